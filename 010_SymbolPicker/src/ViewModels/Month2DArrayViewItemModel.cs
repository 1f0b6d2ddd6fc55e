/*
 * One month row of a two-dimensional option grid. It holds the month text, a hot flag and the
 * row's cells, and builds its label from the month text.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;

namespace SymbolPicker.ViewModels
{
    public class Month2DArrayViewItemModel : BindableBase
    {

        #region Property
        private string month;

        public string Month
        {
            get => month;
            set
            {
                if (month == value)
                {
                    return;
                }
                month = value;
                RaisePropertyChanged(nameof(Month));
            }
        }

        /// <summary>
        /// Setting IsHot raises no notification, and Display is not notified when Month or IsHot
        /// changes.
        /// </summary>
        public bool IsHot { get; set; }

        public String Display
        {
            get
            {
                if (IsHot == false)
                {
                    // The label drops the first two characters of Month; for example, "2406" shows
                    // "06", or "06*" when hot. A null Month or one shorter than two characters
                    // throws here.
                    return Month.Substring(2);
                }
                else
                {
                    return Month.Substring(2) + "*";
                }
            }
        }
        public ObservableCollection<SymbolInfo2DArrayViewItemModel> ItemsSource { get; } = new ObservableCollection<SymbolInfo2DArrayViewItemModel>();

        #endregion Property

        #region Constructor
        public Month2DArrayViewItemModel()
        {
        }
        #endregion Constructor
    }
}
