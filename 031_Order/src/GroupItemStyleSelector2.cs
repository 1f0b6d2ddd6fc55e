/*
 * Picks the header style for each group in a grouped list, reading both styles from the shared
 * UserControl4 instance's resources. When that instance's group_list holds more than one entry,
 * outer groups get the first-level style and innermost groups get the second-level style;
 * otherwise every group gets the first-level style. A helper reads a group's Parent property by
 * reflection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Reflection;
using FastOrderBox;

namespace Order
{
    public class GroupItemStyleSelector2 : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style _style;

            CollectionViewGroup group = item as CollectionViewGroup;

            DependencyObject parent = DependencyObjectExtensions.GetParentObject(container);
            // Creates the shared instance on first use so that its resources can be looked up.
            if (UserControl4.self == null)
            {
                UserControl4.self = new UserControl4();
            }

            if (UserControl4.self.group_list.Count > 1)
            {
                if (!group.IsBottomLevel)
                {
                    _style = UserControl4.self.FindResource("GroupHeaderStyleFirstLevel") as Style;
                }
                else
                {
                    _style = UserControl4.self.FindResource("GroupHeaderStyleSecondLevel") as Style;
                }
            }
            else
            {
                _style = UserControl4.self.FindResource("GroupHeaderStyleFirstLevel") as Style;
            }
            
            
            return _style;
        }


        public CollectionViewGroup GetParent(CollectionViewGroup group)
        {
            CollectionViewGroup rootGroup = null;
            try
            {
                rootGroup = (CollectionViewGroup)group.GetType().GetProperty("Parent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(group, null);
            }
            catch (Exception)
            {

                // Any failure in the reflective lookup yields null rather than throwing.
                return null;
            }

            return rootGroup;
        }
    }
}
