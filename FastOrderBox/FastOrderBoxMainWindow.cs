using System.Windows;
using NewOrderBox;
using static I4Framework.Define;

namespace FastOrderBox
{
    /// <summary>
    /// The fast order window of one symbol: an order box for new orders of the account it is
    /// opened with. The callers keep the windows they open (by symbol) and move them to another
    /// account with ChangeAccount.
    /// </summary>
    public class FastOrderBoxMainWindow : Window
    {
        private readonly OrderBox orderBox;
        private readonly string m_symbol;

        public FastOrderBoxMainWindow(string account, string brokerID, string symbol)
        {
            m_symbol = symbol ?? "";
            Title = m_symbol;
            SizeToContent = SizeToContent.WidthAndHeight;
            orderBox = new OrderBox((int)OrderBoxType.New, account, brokerID, m_symbol, 1, (int)SideEnum.Buy, "");
            Content = orderBox;
        }

        /// <summary>
        /// Orders from this window go to another account from now on.
        /// </summary>
        public void ChangeAccount(string account, string brokerID)
        {
            orderBox.SetData((int)OrderBoxType.New, account, brokerID, m_symbol, 1, (int)SideEnum.Buy, "");
        }
    }

    /// <summary>
    /// Opens fast order windows.
    /// </summary>
    public static class MutilControl
    {
        /// <summary>
        /// Opens and shows a fast order window for the symbol and account: at the given place
        /// (left, top) when asked to, otherwise centred on the main window.
        /// </summary>
        public static FastOrderBoxMainWindow ShowOrderBox(string account, string brokerID, string symbol, bool usePosition, double left, double top)
        {
            FastOrderBoxMainWindow window = new FastOrderBoxMainWindow(account, brokerID, symbol);
            window.Owner = Application.Current == null ? null : Application.Current.MainWindow;
            if (usePosition)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = left;
                window.Top = top;
            }
            else
            {
                window.WindowStartupLocation = window.Owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            }
            window.Show();
            return window;
        }
    }
}
