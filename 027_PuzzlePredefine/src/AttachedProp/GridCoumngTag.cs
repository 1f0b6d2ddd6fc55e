/*
 * Declares an attached string property named "Tag" with an empty-string default, owned by
 * GridCoumngTag. GetTag and SetTag are the static accessors XAML needs to read and write it on any
 * DependencyObject. SetTag with a non-string value throws from SetValue.
 */
using System.Windows;
using System.Windows.Controls;


namespace Puzzle.Predefine.AttachedProp
{
    #pragma warning disable 1591

    public static class GridCoumngTag
    {
        public static readonly DependencyProperty TagProperty =
            DependencyProperty.RegisterAttached("Tag",
                                                typeof(string),
                                                typeof(GridCoumngTag),
                                                new FrameworkPropertyMetadata(""));

        public static object GetTag(DependencyObject dependencyObject)
        {
            return dependencyObject.GetValue(TagProperty);
        }

        public static void SetTag(DependencyObject dependencyObject, object value)
        {
            dependencyObject.SetValue(TagProperty, value);
        }
    }

    #pragma warning restore 1591
}
