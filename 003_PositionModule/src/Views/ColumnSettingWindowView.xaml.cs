using System;
using System.Windows;
using System.Windows.Controls;
using PositionModule.ViewModels;

namespace PositionModule.Views
{
    /// <summary>
    /// The position grid's column chooser: shows or hides the grid's columns through the column
    /// settings; the layout is saved (and sent to the other grids of the same key) when it closes.
    /// </summary>
    public partial class ColumnSettingWindowView : Window
    {
        public ColumnSettingWindowView(ColumnSettingWindowViewModel viewModel, DataGrid dataGrid)
        {
            InitializeComponent();
            DataContext = viewModel;
            Owner = Window.GetWindow(dataGrid);
            Closed += (sender, e) => viewModel.Save();
        }
    }
}
