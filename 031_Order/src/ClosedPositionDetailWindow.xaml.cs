/*
 * Hosts the detail control for a ClosedPosition and, on close, clears that owner's detail_win
 * reference and resets showDetailType to 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace Order
{
    /// <summary>
    /// ClosedPositionDetailWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ClosedPositionDetailWindow : Window
    {
        /// <summary>
        /// Must be set before the window is shown; the detail control reads its winID on Loaded.
        /// </summary>
        public ClosedPosition parent;
        public ClosedPositionDetailWindow()
        {
            InitializeComponent();
            Icon = Application.Current.MainWindow.Icon;
            this.Closed += ClosedPositionDetailWindow_Closed;
        }
        private void ClosedPositionDetailWindow_Closed(object sender, EventArgs e)
        {
            parent.detail_win = null;
            parent.showDetailType = 0;
        }
    }
}
