/*
 * Backs one entry in an opened-widget list. It keeps the widget view, its region type and the
 * owning OpenedWidgetItem, and its close button removes the widget from the MDI container. Closing
 * first drops the entry from the parent's combo box, then queues the removal onto this control's
 * dispatcher from a short-lived STA thread, so the container work runs on the UI thread after the
 * click handler returns. The removal finds the first MdiChild holding the view, takes the view
 * out, lowers the open count in WidgetsContainerControl.dict_RegionTypeCount, refreshes the parent
 * list and closes the MdiChild once it has no items left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WidgetsContainer.Views;
using  Puzzle.Predefine.Enum;
using WPF.MDI;

namespace WidgetsContainer
{
    /// <summary>
    /// WidgetListItem.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetListItem : UserControl
    {
        private Guid guid = Guid.NewGuid();
        FrameworkElement View;
        String RegionType = "";
        OpenedWidgetItem parent;
        Puzzle.Interfaces.Infrastructure.IEventPlatform closeWidgetByMdiEventPlatform;
        public WidgetListItem(String regionType, FrameworkElement view, OpenedWidgetItem _parent)
        {
            this.InitializeComponent();
            RegionType = regionType;
            View = view;
            parent = _parent;
            // Requires WidgetsContainerModule.OnInitialized to have set EventPlatformFactory
            // before any item is created.
            closeWidgetByMdiEventPlatform = WidgetsContainerModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.CloseWidgetByMdi);//關閉MDI-widget
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // The combo box entry is removed at once, before the queued container work runs.
            if (parent != null)
            {
                (this.parent.comboBox).Items.Remove(this);
            }

            // The thread only posts work back to this control's dispatcher, so every container
            // access inside runs on the UI thread.
            Thread thread = new Thread(delegate ()
            {
                (this).Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    // Taken as a list, so the loop is not affected when a child is closed inside
                    // it.
                    List<MdiChild> widgets = (WidgetsContainerControl.self.PART_MdiContainer.Children.Cast<MdiChild>()).ToList();
                    foreach (MdiChild mdiChild in widgets)
                    {
                        // First case: the view itself is an item of this child, so its tab is
                        // released before the item is removed.
                        if (mdiChild.ItemsSource.Contains(View))
                        {
                            mdiChild.ReleaseTabItem(View);
                            mdiChild.ItemsSource.Remove(View);
                            // Without a title, the count key is RegionType plus StartUpParam. With
                            // a title, the titled key is tried first and then the untitled one.
                            // Only an existing key is decremented. For example, RegionType Quote,
                            // StartUpParam A and title T try QuoteAT, then QuoteA.
                            if (string.IsNullOrEmpty(parent.widget_title))
                            {
                                if (WidgetsContainerControl.dict_RegionTypeCount.ContainsKey(RegionType + parent.StartUpParam))
                                {
                                    WidgetsContainerControl.dict_RegionTypeCount[RegionType + parent.StartUpParam]--;
                                }
                            }
                            else
                            {
                                if (WidgetsContainerControl.dict_RegionTypeCount.ContainsKey(RegionType + parent.StartUpParam + parent.widget_title))
                                {
                                    WidgetsContainerControl.dict_RegionTypeCount[RegionType + parent.StartUpParam + parent.widget_title]--;
                                }
                                else if (WidgetsContainerControl.dict_RegionTypeCount.ContainsKey(RegionType + parent.StartUpParam))
                                {
                                    WidgetsContainerControl.dict_RegionTypeCount[RegionType + parent.StartUpParam]--;
                                }
                            }
                            WidgetsContainerControl.self.UpdateOpenedWidgetItem(parent.MdiChildTitle, RegionType);
                            // The child is closed through its own close handler once its last item
                            // is gone. The method returns after the first match, so at most one
                            // child is changed.
                            if (mdiChild.ItemsSource.Count == 0)
                            {
                                mdiChild.closeButton_Click(null, null);
                            }
                            return;
                        }

                        // A TempWidget view may be held by the child directly, and is then removed
                        // without releasing a tab. It may also be held through its RealContent,
                        // which is released and removed like the first case.
                        if (View is TempWidget tempWidget)
                        {
                            if (mdiChild.ItemsSource.Contains(tempWidget))
                            {
                                mdiChild.ItemsSource.Remove(tempWidget);
                                if (string.IsNullOrEmpty(parent.widget_title))
                                {
                                    if (WidgetsContainerControl.dict_RegionTypeCount.ContainsKey(RegionType + parent.StartUpParam))
                                    {
                                        WidgetsContainerControl.dict_RegionTypeCount[RegionType + parent.StartUpParam]--;
                                    }
                                }
                                else
                                {
                                    if (WidgetsContainerControl.dict_RegionTypeCount.ContainsKey(RegionType + parent.StartUpParam + parent.widget_title))
                                    {
                                        WidgetsContainerControl.dict_RegionTypeCount[RegionType + parent.StartUpParam + parent.widget_title]--;
                                    }
                                    else if (WidgetsContainerControl.dict_RegionTypeCount.ContainsKey(RegionType + parent.StartUpParam))
                                    {
                                        WidgetsContainerControl.dict_RegionTypeCount[RegionType + parent.StartUpParam]--;
                                    }
                                }
                                WidgetsContainerControl.self.UpdateOpenedWidgetItem(parent.MdiChildTitle, RegionType);
                                if (mdiChild.ItemsSource.Count == 0)
                                {
                                    mdiChild.closeButton_Click(null, null);
                                }
                                return;
                            }
                            else if (mdiChild.ItemsSource.Contains(tempWidget.RealContent))
                            {
                                mdiChild.ReleaseTabItem(tempWidget.RealContent);
                                mdiChild.ItemsSource.Remove(tempWidget.RealContent);
                                if (string.IsNullOrEmpty(parent.widget_title))
                                {
                                    if (WidgetsContainerControl.dict_RegionTypeCount.ContainsKey(RegionType + parent.StartUpParam))
                                    {
                                        WidgetsContainerControl.dict_RegionTypeCount[RegionType + parent.StartUpParam]--;
                                    }
                                }
                                else
                                {
                                    if (WidgetsContainerControl.dict_RegionTypeCount.ContainsKey(RegionType + parent.StartUpParam + parent.widget_title))
                                    {
                                        WidgetsContainerControl.dict_RegionTypeCount[RegionType + parent.StartUpParam + parent.widget_title]--;
                                    }
                                    else if (WidgetsContainerControl.dict_RegionTypeCount.ContainsKey(RegionType + parent.StartUpParam))
                                    {
                                        WidgetsContainerControl.dict_RegionTypeCount[RegionType + parent.StartUpParam]--;
                                    }

                                }

                                WidgetsContainerControl.self.UpdateOpenedWidgetItem(parent.MdiChildTitle, RegionType);
                                if (mdiChild.ItemsSource.Count == 0)
                                {
                                    mdiChild.closeButton_Click(null, null);
                                }
                                return;
                            }
                        }

                    }
                    // Reached only when no MdiChild held the view or its content; the parent item
                    // is then updated with a null first argument.
                    this.parent.UpdateItem(null, this.parent.MdiChildTitle);
                }));
            });
            // The apartment state can only be set before the thread starts.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

    }
}
