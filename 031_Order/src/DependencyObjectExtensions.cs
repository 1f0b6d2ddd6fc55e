/*
 * Finds one parent step for a WPF element across both logical and visual trees, so callers can
 * walk upward through content elements and framework elements alike.
 */
using System.Windows;
using System.Windows.Media;

namespace Order
{
    public static class DependencyObjectExtensions
    {
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null) return null;

            ContentElement contentElement = child as ContentElement;
            if (contentElement != null)
            {
                // Content elements are not visuals, so this branch never falls back to
                // VisualTreeHelper and returns null when neither lookup finds a parent.
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement frameworkContentElement = contentElement as FrameworkContentElement;
                return frameworkContentElement != null ? frameworkContentElement.Parent : null;
            }

            FrameworkElement frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            // Reached when a framework element has no logical parent, or for plain visuals.
            return VisualTreeHelper.GetParent(child);
        }
    }
}
