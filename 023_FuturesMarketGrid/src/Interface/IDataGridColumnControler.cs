using System.Collections.ObjectModel;

namespace FuturesMarketGrid.Interface
{
    /// <summary>
    /// DataGridColumnControl이 상속받아야하는 추상 Interface
    /// </summary>
    public interface IDataGridColumnControler
    {
        /// <summary>
        /// Rows the settings panel edits.
        /// </summary>
        ObservableCollection<object> ItemsSource { get; }

        /// <summary>
        /// Resets the panel's values to their defaults.
        /// </summary>
        void RestoreDefaultValue();
        void Save();

        //Global 값반영
        void Apply();         
    }
}
