using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using static I4Framework.Define;

namespace Order
{
    /// <summary>
    /// The order manager's main page (the host's MainControl). It handles the framework message
    /// "ChangeComponent" (a dictionary: CName the component, OM_UC&lt;n&gt; for UserControl&lt;n&gt;;
    /// GName the grid; GRowH, optional, the row's new height): the named component takes the
    /// row of the component that asked, or row 1 when the asker is not in that grid.
    /// </summary>
    public partial class OrderManagerPage : Page
    {
        private static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>
        {
            { "OM_UC1", typeof(UserControl1) }, { "OM_UC2", typeof(UserControl2) }, { "OM_UC3", typeof(UserControl3) }, { "OM_UC4", typeof(UserControl4) },
        };

        /// <summary>Each component is created once and kept, so switching back shows the same one.</summary>
        private readonly Dictionary<string, UIElement> components = new Dictionary<string, UIElement>();

        public OrderManagerPage()
        {
            InitializeComponent();
            components["OM_UC2"] = OM_UC2;
            components["OM_UC3"] = OM_UC3;
            components["OM_UC4"] = OM_UC4;
            Func.RegisterMessage(this, "ChangeComponent");
            // A query view shows its collapsed tab in its Loaded, which a TabControl raises only
            // for the selected tab's view: the page raises it on them once it is loaded.
            Loaded += delegate
            {
                foreach (TabItem tab in OM_Tabs.Items.OfType<TabItem>().Where(t => t.Visibility == Visibility.Collapsed))
                {
                    ((UIElement)tab.Content).RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent));
                }
            };
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                Dictionary<string, string> para = MsgData as Dictionary<string, string>;
                if (Group.ToString() != "ChangeComponent" || para == null)
                {
                    return;
                }
                Grid grid = FindName(para["GName"]) as Grid;
                UIElement component;
                if (!components.TryGetValue(para["CName"], out component))
                {
                    components[para["CName"]] = component = (UIElement)Activator.CreateInstance(componentTypes[para["CName"]]);
                }
                if (grid == null || grid.Children.Contains(component))
                {
                    return;
                }
                UIElement asker = sender as UIElement;
                int row = asker != null && grid.Children.Contains(asker) ? Grid.GetRow(asker) : 1;
                foreach (UIElement child in grid.Children.Cast<UIElement>().Where(c => Grid.GetRow(c) == row && !(c is GridSplitter)).ToList())
                {
                    grid.Children.Remove(child);
                }
                Grid.SetRow(component, row);
                grid.Children.Add(component);
                if (para.ContainsKey("GRowH"))
                {
                    grid.RowDefinitions[row].Height = (GridLength)new GridLengthConverter().ConvertFromString(para["GRowH"]);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
