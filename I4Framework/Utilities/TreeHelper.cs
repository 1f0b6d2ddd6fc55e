using System.Windows;
using System.Windows.Media;

namespace I4Framework.Utilities
{
    /// <summary>Visual tree look-ups.</summary>
    public static class TreeHelper
    {
        /// <summary>The element of type T at point (relative to reference) or its nearest such ancestor.</summary>
        public static T TryFindFromPoint<T>(UIElement reference, Point point) where T : DependencyObject
        {
            if (reference == null) return null;
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            while (element != null && !(element is T))
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            return element as T;
        }
    }

    /// <summary>Element look-ups below a parent.</summary>
    public static class UIHelper
    {
        /// <summary>The first descendant of type T named childName (any T when childName is empty).</summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typed && (string.IsNullOrEmpty(childName) || (child as FrameworkElement)?.Name == childName))
                    return typed;
                T found = FindChild<T>(child, childName);
                if (found != null) return found;
            }
            return null;
        }
    }
}
