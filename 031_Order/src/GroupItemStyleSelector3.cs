/*
 * Picks a header style for each group in a grouped WPF list: groups that contain subgroups get the
 * first-level style, and bottom-level groups get the second-level one. Both styles are found
 * through a shared UserControl4_1 instance, created on first use. A helper reads a group's Parent
 * property by reflection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Order
{
    public class GroupItemStyleSelector3 : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style style2=null;
            CollectionViewGroup group = item as CollectionViewGroup;
            DependencyObject parent = DependencyObjectExtensions.GetParentObject(container);
            

            // FindResource needs an element to search from, so one shared instance is made here
            // and reused by later calls.
            if (UserControl4_1.self == null)
            {
                UserControl4_1.self = new UserControl4_1();
            }
            if (!group.IsBottomLevel)
            {
                style2 = UserControl4_1.self.FindResource("GroupHeaderStyleFirstLevel") as Style;
            }
            else//底层
            {
                style2 = UserControl4_1.self.FindResource("GroupHeaderStyleSecondLevel") as Style;
            }
            return style2;
        }
        public CollectionViewGroup GetParent(CollectionViewGroup group)
        {
            CollectionViewGroup parentGroup=null;
            try
            {
                // The lookup includes non-public members; any failure, such as no such property,
                // is caught and yields null.
                parentGroup = (CollectionViewGroup)group.GetType().GetProperty("Parent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(group, null);
            }
            catch (Exception e)
            {
                return null;
            }
            return parentGroup;
        }
    }
}
