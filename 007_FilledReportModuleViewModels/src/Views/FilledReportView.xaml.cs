using System;
using System.Windows.Controls;
using FilledReportModule.ViewModels;
using Puzzle.Predefine.Interfaces;

namespace FilledReportModule.Views
{
    /// <summary>
    /// The filled-report widget: the summary panel (one row per symbol) beside the fills. The
    /// summary's chosen row sets which fills the detail shows.
    /// </summary>
    public partial class FilledReportView : UserControl, IMasterWidget
    {
        public readonly FilledReportSummaryViewModel _summaryViewModel = new FilledReportSummaryViewModel();
        private readonly FilledReportDetailView detailView;
        private IMdiWindow _mdiWindow;
        private Guid _channel = Guid.Empty;

        public FilledReportView()
        {
            InitializeComponent();
            summaryGrid.DataContext = _summaryViewModel;

            // The summary is in place before the detail starts its query.
            detailView = new FilledReportDetailView(this);
            _summaryViewModel.Detail = detailView.ViewModel;
            detailHost.Content = detailView;
        }

        public void Dispose()
        {
            detailView.ViewModel.Dispose();
        }

        public string GetSettingString()
        {
            return detailView.ViewModel.GetSettingString();
        }

        public void SetSettingString(string setting)
        {
            detailView.ViewModel.SetSettingString(setting);
        }

        public Guid GetChannelId()
        {
            return _channel;
        }

        public void SetChannelId(Guid guid)
        {
            _channel = guid;
        }

        public IMdiWindow MdiWindow
        {
            get { return _mdiWindow; }
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            _mdiWindow = mdiWindow;
        }
    }
}
