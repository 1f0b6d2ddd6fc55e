/*
 * One row in a list of opened windows showing its title. Rows built with isChild false lose their
 * delete and rename buttons once loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WidgetsContainer
{
    /// <summary>
    /// OpenedWindowListItem.xaml 的交互逻辑
    /// </summary>
    public partial class OpenedWindowListItem : UserControl
    {
        /// <summary>
        /// Set once in the constructor; read in Loaded to decide whether the row keeps its buttons.
        /// </summary>
        private readonly bool IsChild;
        private string Title = "";
        private string Pid = "";
        private string Guid = "";
        public OpenedWindowListItem(string title,bool isChild,string pid, bool showDefultButton = true)
        {
            InitializeComponent();
            Title = title;
            this.Pid = pid;
            IsChild = isChild;
            text_name.Text = this.Title;
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(!IsChild)
            {
                // Removing the buttons from the grid's children, rather than hiding them, drops
                // them from layout entirely.
                grid.Children.Remove(btn_delete);
                grid.Children.Remove(btn_rename);
            }
        }

        private void btn_rename_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
