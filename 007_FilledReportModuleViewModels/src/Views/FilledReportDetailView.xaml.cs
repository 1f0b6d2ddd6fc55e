using System.Windows;
using System.Windows.Controls;
using FilledReportModule.ViewModels;

namespace FilledReportModule.Views
{
    /// <summary>
    /// The fills grid inside the filled-report widget. Its view model gets the view, then starts
    /// its query; the query result goes on to the summary of the widget around it (parent).
    /// </summary>
    public partial class FilledReportDetailView : UserControl
    {
        public FilledReportView parent;
        private readonly FilledReportDetailViewModel viewModel;

        public FilledReportDetailView(FilledReportView parent)
        {
            this.parent = parent;
            InitializeComponent();

            viewModel = DataContext as FilledReportDetailViewModel;
            viewModel.view = this;
            viewModel.SetService();
        }

        public FilledReportDetailViewModel ViewModel
        {
            get { return viewModel; }
        }

        /// <summary>
        /// The view model's filter command takes the button and the column name (the button's Tag).
        /// </summary>
        private void FilterToggle_Click(object sender, RoutedEventArgs e)
        {
            viewModel.FilterColumnCommand.Execute(new object[] { sender, ((FrameworkElement)sender).Tag });
        }
    }
}
