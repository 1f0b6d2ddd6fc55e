/*
 * Picks a WPF style for each group header in a grouped collection view: groups that still hold
 * subgroups get the first-level header style, and innermost groups get the second-level one. Both
 * styles are looked up as resources on a new ExerciseStatus instance. A helper reads a group's
 * "Parent" property through reflection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Reflection;

namespace Order
{
    public class GroupItemStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style groupStyle;
            CollectionViewGroup group = item as CollectionViewGroup;
            DependencyObject t = DependencyObjectExtensions.GetParentObject(container);
            ExerciseStatus stackH = new ExerciseStatus();

            // IsBottomLevel is true when a group holds items rather than subgroups, so with two
            // grouping levels outer groups take FirstLevel and inner groups take SecondLevel.
            if (!group.IsBottomLevel)
            {
                groupStyle = stackH.FindResource("GroupHeaderStyleFirstLevel") as Style;
            }
            else
            {
                groupStyle = stackH.FindResource("GroupHeaderStyleSecondLevel") as Style;
            }
            return groupStyle;
        }

        public CollectionViewGroup GetParent(CollectionViewGroup group)
        {
            // Looks up the "Parent" property via reflection; returns null if there is a problem.
            CollectionViewGroup parentGroup = null;
            try
            {
                // NonPublic in the flags lets this reach a non-public Parent property.
                parentGroup = 
                    ((CollectionViewGroup)(group.
                    GetType().GetProperty("Parent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(group, null)));
            }
            catch (Exception)
            {
                return null;
            }
            return parentGroup;
        }
    }
}
