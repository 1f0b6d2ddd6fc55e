/*
 * Holds a list of column data for the column settings window, and its constructor does no setup of
 * its own.
 */
using Prism.Mvvm;
using Prism.Commands;

using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;

using System.Collections.ObjectModel;
using Puzzle.Predefine.Interfaces.Services;
using TCoreAPI;


namespace RealtimeFund.ViewModels
{
    public class ColumnSettingWindowViewModel : BindableBase
    {
        public ColumnSettingWindowViewModel()
        {
        }

        #region Variable
        /// <summary>
        /// Because this list is static, every instance of the view model and any caller use the
        /// same collection for the life of the process.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        #endregion
    }
}
