/*
 * Dialog for saving or loading named layouts. The constructor's type picks the mode: 1 saves a
 * workspace, 2 loads a workspace, 3 opens a page and 4 saves a page. On load, the list is filled
 * either from the section names of WorkSpace\Layout.ini or from the "page_" files in the WorkSpace
 * folder next to the entry assembly. Each item's close button removes that item and its stored
 * data. OK ends with a LayoutItem in the view model's SelectLayout, which is reachable through the
 * public viewModel field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WidgetsContainer.ViewModels;
using I4Framework;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// LayoutSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LayoutSettingWindow : Window
    {
        /// <summary>
        /// Cast from the DataContext set up in XAML; the handlers below assume it is not null.
        /// </summary>
        public LayoutSettingWindowViewModel viewModel;
        /// <summary>
        /// Mode 1 to 4 as set by the constructor. Any other value keeps the default title and
        /// height, and Window_Loaded then lists nothing.
        /// </summary>
        private int m_type;

        public LayoutSettingWindow(int type)
        {
            InitializeComponent();

            viewModel = this.DataContext as LayoutSettingWindowViewModel;
            m_type = type;
            if (type == 1)
            {
                this.Title = Func.GetResource("LayoutSettingWindow.k0", "Save WorkSpace").ToString();
                this.Height = 270;
            }
            else if (type == 2)
            {
                this.Title = Func.GetResource("LayoutSettingWindow.k1", "Load WorkSpace").ToString();
                // The load modes hide the name entry grid, so only a picked list item can be
                // confirmed.
                this.grid_new.Visibility = Visibility.Hidden;
                this.Height = 270;
            }
            else if (type == 3)
            {
                this.Title = Func.GetResource("WidgetsContainer.Menu.File.OpenFile", "Open Page").ToString();
                this.grid_new.Visibility = Visibility.Hidden;
                this.Height = 350;
            }
            else if (type == 4)
            {
                this.Title = Func.GetResource("WidgetsContainer.Menu.File.SavePage", "Save Page").ToString();
                this.Height = 350;
            }


            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
            
            // Wires the template's close button after the dark style may have replaced the
            // template; nothing is wired if the part is not found.
            OnApplyTemplate();
            this.KeyDown += new System.Windows.Input.KeyEventHandler(LayoutSettingWindow_KeyDown);
        }
        void LayoutSettingWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Escape reuses the Cancel handler, which ignores its arguments.
                this.btn_cancel_Click(this.btn_cancel, null);
            }
        }
        public override void OnApplyTemplate()
        {
            Button btn_Close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_Close != null)
            {
                btn_Close.Click += new RoutedEventHandler(btn_cancel_Click);
            }
        }
        /// <summary>
        /// In the save modes a typed name is trimmed and all spaces are removed, so " My Layout "
        /// becomes "MyLayout". The reserved names "last" and "default" are ignored and the dialog
        /// stays open. Any other name is added as a new item and selected. In the load modes, whose
        /// name box is hidden, the picked item is taken as it is.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                string name = "";
                if (!String.IsNullOrEmpty(viewModel.NewLayoutName))
                {
                    name = viewModel.NewLayoutName.Trim().Replace(" ", "");
                }
                // The mode check matters because picking an item also fills NewLayoutName. Without
                // it, confirming in a load mode would add a copy of the picked item.
                if (!String.IsNullOrEmpty(name) && m_type != 2 && m_type != 3)
                {
                    // The check runs on the stripped text, so " last " is refused too. It is
                    // case-sensitive, so "Last" passes.
                    if (name == "last" || name == "default")
                    {

                        return;
                    }
                    // There is no check for an existing entry, so saving under a listed name adds
                    // a second item with the same Tag.
                    LayoutItem item = new LayoutItem();
                    item.MouseDoubleClick += new MouseButtonEventHandler(Item_MouseDoubleClick);
                    item.text_name.Text = name;
                    item.Tag = name;

                    item.btn_close.Tag = name;

                    item.text_name.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;

                    listView.Items.Add(item);
                    // Selecting the new item makes it the dialog's result.
                    viewModel.SelectLayout = item;

                }

                // With no usable typed name and nothing picked, OK leaves the dialog open.
                if (viewModel.SelectLayout == null)
                {
                    return;
                }

                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                // Any error is logged and the dialog stays open without a result.
                WidgetsContainerModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click confirms only in the load modes. In the save modes it just selects the
            // item, which copies its name into the name box.
            if(this.m_type == 2 || this.m_type == 3)
            {
                btn_ok_Click(null, null);
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing first keeps a repeated Loaded event from listing entries twice.
                this.listView.Items.Clear();
                if (m_type == 1 || m_type == 2)
                {
                    //加载布局文件
                    System.IO.FileInfo dirinfo = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                    string layoutFile = dirinfo.Directory.FullName + "\\WorkSpace\\" + "Layout.ini";
                    if (System.IO.File.Exists(layoutFile))
                    {
                        // Each INI section is one saved workspace. "last" is never listed, and
                        // nothing is listed when the file is absent.
                        var sectionNames = TCoreAPI.Util.ReadSections(layoutFile);

                        foreach (var name in sectionNames)
                        {
                            if (name != "last")
                            {
                                LayoutItem item = new LayoutItem();
                                item.MouseDoubleClick += new MouseButtonEventHandler(Item_MouseDoubleClick);

                                item.text_name.Text = name;
                                // The item and its close button both carry the section name, which
                                // Btn_close_Click matches on.
                                item.Tag = name;

                                item.btn_close.Tag = name;

                                item.text_name.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;

                                listView.Items.Add(item);

                                item.btn_close.Click += new RoutedEventHandler(Btn_close_Click);
                            }
                        }
                    }
                }
                else if (m_type == 3 || m_type == 4)
                {
                    System.IO.FileInfo dirinfo = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                    //加载所有的page_文件
                    string workDir = dirinfo.Directory.FullName + "\\WorkSpace\\";
                    // Throws if the WorkSpace folder is missing; the catch below then leaves the
                    // list empty.
                    string[] files = System.IO.Directory.GetFiles(workDir);
                    for (int i = 0; i < files.Length; i++)
                    {
                        System.IO.FileInfo file = new System.IO.FileInfo(files[i]);
                        // Files ending in "_last" are companions of a page; they are hidden here
                        // and deleted along with their page.
                        if (file.Name != "page_last" && file.Name != "page_default" && !file.Name.EndsWith("_last"))
                        {
                            // A page whose file name also exists in the Pages folder next to
                            // WorkSpace is left out.
                            if(System.IO.File.Exists(dirinfo.Directory.FullName + "\\Pages\\"+ file.Name))
                            {
                                continue;
                            }
                            if (file.Name.StartsWith("page_"))
                            {
                                LayoutItem item = new LayoutItem();
                                item.MouseDoubleClick += new MouseButtonEventHandler(Item_MouseDoubleClick);

                                // Only the display text drops the prefix; the Tags keep the full
                                // file name, for example "page_Main" is shown as "Main". Replace
                                // removes every occurrence of "page_", not just the leading one.
                                item.text_name.Text = file.Name.Replace("page_", "");
                                item.Tag = file.Name;

                                item.btn_close.Tag = file.Name;

                                item.text_name.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;

                                listView.Items.Add(item);

                                item.btn_close.Click += new RoutedEventHandler(Btn_close_Click);
                            }
                        } 
                    }
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            // Holds the INI section name in the workspace modes, or the page file name in the page
            // modes.
            var name = btn.Tag.ToString();

            // ToList copies the items so that removing one does not change the collection being
            // looped. The break stops after the first match.
            foreach (var item in listView.Items.Cast<LayoutItem>().ToList())
            {
                if (item.Tag.ToString() == name)
                {
                    listView.Items.Remove(item);

                    System.IO.FileInfo dirinfo = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                 
                    string workDir = dirinfo.Directory.FullName + "\\WorkSpace\\";

                    if (m_type == 1 || m_type == 2)
                    {
                        // In the workspace modes the name is also dropped from the shared
                        // AllWorkSpace list.
                        if(WidgetsContainerControl.workSpaceSettings.AllWorkSpace.Contains(name))
                        {
                            WidgetsContainerControl.workSpaceSettings.AllWorkSpace.Remove(name);
                        }
                        string layoutFile = workDir + "Layout.ini";
                        // Here the tag is used as the INI section name in Layout.ini.
                        TCoreAPI.Util.WriteString(name, null, null, layoutFile, "utf-8");
                    }
                    else if(m_type == 3 || m_type == 4)
                    {
                        string[] files = System.IO.Directory.GetFiles(workDir);
                        for (int i = 0; i < files.Length; i++)
                        {
                            System.IO.FileInfo file = new System.IO.FileInfo(files[i]);
                            // Deletes the page and its companion, for example "page_Main" and
                            // "page_Main_last".
                            if(file.Name == name || file.Name == name + "_last")
                            {
                                System.IO.File.Delete(files[i]);
                            }
                        }
                    }
                   
                    break;
                }
            }
        }

        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The index is -1 when the selection is cleared, for example after the selected
                // item is removed.
                if (listView.SelectedIndex == -1)
                {
                    return;
                }
                if (viewModel.SelectLayout != null && viewModel.SelectLayout.text_name != null)
                {
                    // This updates NewLayoutName through the binding, so in the save modes OK
                    // takes the typed-name path for a picked item as well.
                    text1.Text = viewModel.SelectLayout.text_name.Text;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
