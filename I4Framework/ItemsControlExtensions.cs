using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework.Utilities;

namespace I4Framework
{
    /// <summary>Scrolling helpers for lists and grids (the option chain's and option sheets' go-to-ATM).</summary>
    public static class ItemsControlExtensions
    {
        /// <summary>
        /// Scrolls the list's scroll viewer so that item stands in the middle of the visible rows.
        /// With item scrolling (a virtualizing grid) the offset counts rows; otherwise pixels.
        /// </summary>
        public static void ScrollToCenterOfView(this ItemsControl itemsControl, object item)
        {
            int index = itemsControl.Items.IndexOf(item);
            ScrollViewer scrollViewer = UIHelper.FindChild<ScrollViewer>(itemsControl, "");
            if (index < 0 || scrollViewer == null)
            {
                return;
            }
            if (scrollViewer.CanContentScroll)
            {
                scrollViewer.ScrollToVerticalOffset(Math.Max(0, index - (scrollViewer.ViewportHeight - 1) / 2));
                return;
            }
            FrameworkElement container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (container == null)
            {
                return;
            }
            Point top = container.TransformToAncestor(scrollViewer).Transform(new Point(0, 0));
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + top.Y - (scrollViewer.ViewportHeight - container.ActualHeight) / 2);
        }
    }
}
