using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace I4Framework
{
    /// <summary>Scrolling helpers for lists and grids (the option sheets centre the at-the-money row).</summary>
    public static class ItemsControlExtensions
    {
        /// <summary>
        /// Scrolls itemsControl so that the row of item sits in the middle of the visible rows.
        /// An item that is not in the list leaves the scroll position as it is.
        /// </summary>
        public static void ScrollToCenterOfView(this ItemsControl itemsControl, object item)
        {
            int index = itemsControl.Items.IndexOf(item);
            if (index < 0)
            {
                return;
            }

            ScrollViewer scrollViewer = FindScrollViewer(itemsControl);
            if (scrollViewer == null)
            {
                return;
            }

            if (scrollViewer.CanContentScroll)
            {
                // Item scrolling: offsets and the viewport are counted in rows.
                double offset = index - (scrollViewer.ViewportHeight - 1) / 2;
                scrollViewer.ScrollToVerticalOffset(offset < 0 ? 0 : offset);
                return;
            }

            // Pixel scrolling: the row must be realised to know where it is.
            FrameworkElement container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (container == null)
            {
                (itemsControl as DataGrid)?.ScrollIntoView(item);
                (itemsControl as ListBox)?.ScrollIntoView(item);
                itemsControl.UpdateLayout();
                container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                if (container == null)
                {
                    return;
                }
            }
            Point top = container.TransformToAncestor(scrollViewer).Transform(new Point(0, 0));
            double pixelOffset = scrollViewer.VerticalOffset + top.Y + container.ActualHeight / 2 - scrollViewer.ViewportHeight / 2;
            scrollViewer.ScrollToVerticalOffset(pixelOffset < 0 ? 0 : pixelOffset);
        }

        private static ScrollViewer FindScrollViewer(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                ScrollViewer found = child as ScrollViewer ?? FindScrollViewer(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
