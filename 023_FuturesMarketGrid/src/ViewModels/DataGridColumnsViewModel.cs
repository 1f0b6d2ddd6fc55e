/*
 * View model for a column settings panel that delegates to an IDataGridColumnControler. It exposes
 * the controller's ItemsSource, and both the restore-default command and Save call straight
 * through to the controller.
 */
using FuturesMarketGrid.Interface;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Windows.Input;

namespace FuturesMarketGrid.ViewModels
{
    public class DataGridColumnsViewModel : BindableBase
    {
        private readonly IDataGridColumnControler dataGridColumnsView;

        public ObservableCollection<object> ItemsSource { get; }

        /// <summary>
        /// Static, so a single collection is shared by every instance; nothing in this class fills
        /// it.
        /// </summary>
        public static readonly ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();

        public ICommand RestoreDefaultCommand
        {
            // A new RelayCommand is built on every read of the property.
            get { return new RelayCommand(RestoreDefaultCommandExecute); }
        }

        public DataGridColumnsViewModel(IDataGridColumnControler dataGridColumnsView)
        {
            Contract.Assert(dataGridColumnsView != null);

            this.dataGridColumnsView = dataGridColumnsView;

            ItemsSource = this.dataGridColumnsView.ItemsSource;
        }

        private void RestoreDefaultCommandExecute()
        {
            dataGridColumnsView.RestoreDefaultValue();
        }

        public void Save()
        {
            dataGridColumnsView.Save();
        }
    }
}
