/*
 * Shows one type of open business window as a combo box: item 0 is a hidden display name, and
 * further WidgetListItem entries stand for each widget instance of that type. The constructor
 * resolves the name from WidgetsContainerControl's static tables; UpdateItem removes entries whose
 * widget is no longer listed in dict_RegionTypeView under RegionType plus startup parameter, then
 * adds the given widget. Choosing an entry asks WidgetsContainerControl.self to bring that
 * widget's window to the top, then selection snaps back to the name.
 */
using Puzzle.Predefine.Domains.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WidgetsContainer.Views;

namespace WidgetsContainer
{
    /// <summary>
    /// OpenedWidgetItem.xaml 的交互逻辑
    /// </summary>
    public partial class OpenedWidgetItem : UserControl
    {
        /// <summary>
        /// Key, or key prefix, into the static lookup tables of WidgetsContainerControl.
        /// </summary>
        public string RegionType;
        /// <summary>
        /// Resolved display name, also used as the fallback label for entries whose widget has no
        /// Tag.
        /// </summary>
        private string widget_name = "";
        public string widget_title = "";
        /// <summary>
        /// Looked up by window title and appended to RegionType to form per-parameter keys.
        /// </summary>
        public string StartUpParam = "";
        public string MdiChildTitle;
        public OpenedWidgetItem(string regionType, string WidgetTitle, string mdiChildTitle)
        {
            InitializeComponent();
            this.RegionType = regionType;
            widget_title = WidgetTitle;
            MdiChildTitle = mdiChildTitle;
            StartUpParam = "";
            // A title with no stored parameter leaves StartUpParam empty, so combined keys equal
            // RegionType alone.
            if(WidgetsContainerControl.dict_StartUpParam.ContainsKey(MdiChildTitle))
            {
                StartUpParam = WidgetsContainerControl.dict_StartUpParam[MdiChildTitle];
            }
            widget_name = "";
            // Lookup order: dict_regionType_title2 by RegionType, dict_regionType_title by
            // RegionType+StartUpParam, then by RegionType, then the passed title. E.g. RegionType
            // "A" and parameter "x" try title2["A"], title["Ax"], title["A"]. When every table
            // misses, widget_name ends up null, because TryGetValue writes the default on failure.
            if (WidgetsContainerControl.dict_regionType_title2.TryGetValue(RegionType, out widget_name))
            {
                ComboBoxItem item = new ComboBoxItem()
                {
                    Content = widget_name
                };
                comboBox.Items.Add(item);
                // Collapsed, the name appears as the closed box's text but not in the drop-down.
                // If no branch matches, the box starts empty.
                item.Visibility = Visibility.Collapsed;
                comboBox.SelectedIndex = 0;
            }
            else if (WidgetsContainerControl.dict_regionType_title.TryGetValue(RegionType+StartUpParam, out widget_name))
            {
                ComboBoxItem item = new ComboBoxItem()
                {
                    Content = widget_name
                };
                comboBox.Items.Add(item);
                item.Visibility = Visibility.Collapsed;
                comboBox.SelectedIndex = 0;
            }
            else if(WidgetsContainerControl.dict_regionType_title.TryGetValue(RegionType , out widget_name))
            {
                ComboBoxItem item = new ComboBoxItem()
                {
                    Content = widget_name
                };
                comboBox.Items.Add(item);
                item.Visibility = Visibility.Collapsed;
                comboBox.SelectedIndex = 0;
            }
            else if (!string.IsNullOrEmpty(WidgetTitle))
            {
                ComboBoxItem item = new ComboBoxItem()
                {
                    Content = WidgetTitle
                };
                comboBox.Items.Add(item);
                item.Visibility = Visibility.Collapsed;
                comboBox.SelectedIndex = 0;
            }
        }
        public void UpdateItem(FrameworkElement widget, string mdiChildTitle)
        {
            try
            {
                // The parameter is looked up by the title passed in, not by the stored
                // MdiChildTitle.
                string startUpParam = "";
                if (WidgetsContainerControl.dict_StartUpParam.ContainsKey(mdiChildTitle))
                {
                    startUpParam = WidgetsContainerControl.dict_StartUpParam[mdiChildTitle];
                }
                //将不属于该业务窗口的控件移除
                foreach (var item in comboBox.Items.Cast<object>().ToList())
                {
                    if (item is WidgetListItem listItem)
                    {
                        if (listItem.Tag != null)
                        {
                            if (listItem.Tag is TempWidget tempWiget)
                            {
                                // TempWidget entries are matched by their RealContent, other
                                // entries by the element itself. A missing key throws, which is
                                // caught and logged below, and then the new widget is not added.
                                if (WidgetsContainerControl.dict_RegionTypeView[RegionType + startUpParam].Contains(tempWiget.RealContent))
                                {
                                    continue;
                                }
                                else
                                {
                                    comboBox.Items.Remove(listItem);
                                }
                            }
                            else if (listItem.Tag is FrameworkElement frame)
                            {
                                if (WidgetsContainerControl.dict_RegionTypeView[RegionType + startUpParam].Contains(frame))
                                {
                                    continue;
                                }
                                else
                                {
                                    comboBox.Items.Remove(listItem);
                                }
                            }
                        }
                    }
                }
                // A null widget makes the call prune only.
                if (widget != null)//增加该控件
                {
                    bool bFind = false;
                    foreach (var existItem in comboBox.Items)
                    {
                        if (existItem is WidgetListItem existChild && existChild.Tag != null)
                        {
                            // Matches by reference against each entry's Tag; a TempWidget is a
                            // FrameworkElement too, so it compares as itself here.
                            if (existChild.Tag is FrameworkElement frame)
                            {
                                if (widget == frame)
                                {
                                    bFind = true;
                                    break;
                                }
                            }

                        }
                    }
                    if (!bFind)
                    {
                        //添加款
                        WidgetListItem sub_item = new WidgetListItem(RegionType, widget, this);
                        // Label comes from the widget's Tag, otherwise from the resolved name.
                        if (widget.Tag != null)
                        {
                            sub_item.text_Name.Text = widget.Tag.ToString();
                        }
                        if (string.IsNullOrEmpty(sub_item.text_Name.Text))
                        {
                            sub_item.text_Name.Text = widget_name;
                        }
                        // This Tag is what pruning, relabelling and selection read later.
                        sub_item.Tag = widget;
                        comboBox.Items.Add(sub_item);
                    }
                }
            }
            catch (Exception e)
            {
                WidgetsContainerModule.CommonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Refreshes labels from each widget's current Tag, since it may change after the entry was
        /// added; runs each time the drop-down opens.
        /// </summary>
        private void UpdateMenuItemHeader()
        {
            foreach (var item in comboBox.Items)
            {
                if (item is WidgetListItem subChild)
                {
                    if (subChild.Tag != null)
                    {
                        FrameworkElement frame = subChild.Tag as FrameworkElement;
                        if (frame.Tag != null)
                        {
                            subChild.text_Name.Text = frame.Tag.ToString();
                        }
                        if (string.IsNullOrEmpty(subChild.text_Name.Text))
                        {
                            subChild.text_Name.Text = widget_name;
                        }
                    }
                }
            }
        }
        private void comboBox_DropDownOpened(object sender, EventArgs e)
        {
            UpdateMenuItemHeader();
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox.SelectedItem is WidgetListItem item)
            {
                if (item.Tag != null)
                {
                    WidgetsContainerControl.self.ShowTopMdiChild(item.Tag as FrameworkElement, this);
                }
            }
            // Going back to the hidden name keeps it displayed and lets the same entry be chosen
            // again. The re-entrant call finds no WidgetListItem at index 0 and changes nothing.
            comboBox.SelectedIndex = 0;
        }
    }
}
