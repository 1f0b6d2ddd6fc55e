/*
 * Drives a position "close" control that offers either a preset percentage or an explicit lot
 * quantity, and keeps a localized action label and an enabled flag in step with the bound
 * position. Percent and AssignQty exclude each other: setting one resets the other, and the
 * percentage comes from whichever PercentItem in ItemsSource becomes checked. Changes to the bound
 * PositionViewData's quantity or availability recompute the label through GetActionDescription,
 * which also updates IsEnabled. The label text pieces are static, so they are loaded once and
 * shared by every instance.
 */
using PositionModule.DataStruct;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using static PositionModule.PositionModuleModule;

namespace PositionModule.ViewModels
{
    public class ClosePercentPositionsViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Preset percentages, one PercentItem each; the first entry is checked by default.
        /// </summary>
        private static List<int> percentList = new List<int>() { 25, 33, 50, 75, 100 };
        /// <summary>
        /// Cached across instances; only the first constructor call with an empty cache fills it
        /// from languageSupport.
        /// </summary>
        private static string closePositionsString = string.Empty;
        private static string lotString = string.Empty;

        private int percent;
        private int assignQty;
        private string actionDescription;
        private bool isEnabled;
        private PositionViewData positionViewData;

        public int Percent
        {
            get { return percent; }
            set
            {
                if (percent == value)
                {
                    return;
                }
                percent = value;
                // The field is stored before AssignQty is cleared, so the AssignQty setter sees a
                // non-zero Percent and does not re-check the first item.
                if (percent > 0)
                {
                    // Setting Percent to 0 skips this block, so clearing the percentage leaves the
                    // label unchanged.
                    AssignQty = 0;
                    ActionDescription = GetActionDescription();
                }
                RaisePropertyChanged();
            }
        }

        public int AssignQty
        {
            get { return assignQty; }
            set
            {
                if (assignQty == value)
                {
                    return;
                }
                assignQty = value;
                // A positive quantity takes over from any percentage: all items are unchecked and
                // Percent is zeroed, which leaves the label alone.
                if (value > 0)
                {
                    foreach (var c in ItemsSource)
                    {
                        c.IsChecked = false;
                    }
                    Percent = 0;
                    // Expects PositionViewData to be set. The quantity is clamped to the larger
                    // side, e.g. LongAvailable 3, ShortAvailable 5 and a requested 8 give 5.
                    var maxLongShortAvilable = Math.Max(positionViewData.LongAvailable, positionViewData.ShortAvailable);
                    if (assignQty > maxLongShortAvilable)
                    {
                        assignQty = maxLongShortAvilable;
                    }
                    ActionDescription = $"{closePositionsString}{assignQty}{lotString}";
                }
                else if (Percent == 0 && ItemsSource.Count > 0)
                {
                    ItemsSource[0].IsChecked = true;
                }
                RaisePropertyChanged();
            }
        }

        public string ActionDescription
        {
            get { return actionDescription; }
            set
            {
                if (actionDescription == value)
                {
                    return;
                }
                actionDescription = value;
                RaisePropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                RaisePropertyChanged();
            }
        }

        public PositionViewData PositionViewData
        {
            get { return positionViewData; }
            set
            {
                // Detaches from the previous position first so it stops updating this view model
                // after the swap.
                if (positionViewData != null)
                {
                    positionViewData.PropertyChanged -= PositionViewData_PropertyChanged;
                }
                positionViewData = value;
                // The handler is attached only when Quantity is non-zero, so a position assigned
                // with zero quantity is not observed for later changes.
                if (positionViewData == null || positionViewData.Quantity == 0)
                {
                    IsEnabled = false;
                }
                else
                {
                    IsEnabled = positionViewData.LongAvailable + positionViewData.ShortAvailable > 0;
                    positionViewData.PropertyChanged += PositionViewData_PropertyChanged;
                }
                ActionDescription = GetActionDescription();
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<PercentItem> ItemsSource { get; } = new ObservableCollection<PercentItem>();

        public ClosePercentPositionsViewModel(ILanguageSupport languageSupport)
        {
            if (string.IsNullOrEmpty(closePositionsString))
            {
                closePositionsString = languageSupport.GetString("PositionModule.Button.ClosePercentPositions");
            }
            if (string.IsNullOrEmpty(lotString))
            {
                lotString = languageSupport.GetString("PositionModule.Button.Lot");
            }
            InitializeItemsSource();
        }

        private void PositionViewData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is PositionViewData)
            {
                switch (e.PropertyName)
                {
                    case "Quantity":
                    case "SumLongQty":
                    case "SumShortQty":
                    case "LongAvailable":
                    case "ShortAvailable":
                        ActionDescription = GetActionDescription();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Also keeps IsEnabled in step as a side effect: it is disabled when there is no position,
        /// the quantity is zero, or nothing is available on either side.
        /// </summary>
        private string GetActionDescription()
        {
            if (positionViewData == null || positionViewData.Quantity == 0
                || positionViewData.LongAvailable + positionViewData.ShortAvailable == 0)
            {
                IsEnabled = false;
            }
            else if (!IsEnabled && positionViewData.Quantity != 0 && positionViewData.LongAvailable + positionViewData.ShortAvailable > 0)
            {
                IsEnabled = true;
            }
            // The percentage or assigned-lot wording is used when there is no position or it is
            // top-most. Otherwise the lot count is computed for the current percentage.
            if (PositionViewData == null || PositionViewData.IsTopMost)
            {
                if (Percent == 0)
                {
                    return $"{closePositionsString}{AssignQty}{lotString}";
                }
                else
                {
                    return $"{closePositionsString}({Percent}%)";
                }
            }
            else
            {
                if (AssignQty != 0)
                {
                    // Only percentage closing applies here, so any explicit quantity is cleared.
                    AssignQty = 0;
                }
                // Dividing by a decimal keeps the fraction, e.g. Percent 33 gives 0.33 rather than
                // integer 0.
                var qty = OrderService.QtyOfCloseNetPositionByPercent(PositionViewData.BrokerID,
                    PositionViewData.AccountID, PositionViewData.Symbol, Percent / (decimal)100, null);
                return $"{closePositionsString}{qty}{lotString}";
            }
        }

        private void InitializeItemsSource()
        {
            // The handler is attached before the items are added so that each preset item gets its
            // IsChecked handler.
            ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
            foreach (var p in percentList)
            {
                ItemsSource.Add(new PercentItem() { Percent = p });
            }
            if (ItemsSource.Count > 0) ItemsSource[0].IsChecked = true;
        }

        private void ItemsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                //  移除的item处理
                foreach (var item in e.OldItems)
                {
                    if (item is INotifyPropertyChanged notifyPropertyChanged)
                    {
                        notifyPropertyChanged.PropertyChanged -= NotifyPropertyChanged_PropertyChanged;
                    }
                }
            }
            if (e.NewItems != null)
            {
                //  新增的item处理
                foreach (var item in e.NewItems)
                {
                    if (item is INotifyPropertyChanged notifyPropertyChanged)
                    {
                        notifyPropertyChanged.PropertyChanged += NotifyPropertyChanged_PropertyChanged;
                    }
                }
            }
        }

        private void NotifyPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var percentItem = sender as PercentItem;
            // Only a change to checked is acted on; unchecking an item leaves Percent as it is.
            if (percentItem != null && e.PropertyName == "IsChecked" && percentItem.IsChecked)
            {
                Percent = percentItem.Percent;
            }
        }

        public void Dispose()
        {
            // Clears the presets and detaches from the position so the position no longer calls
            // back into this instance.
            ItemsSource.Clear();
            if (positionViewData != null)
            {
                positionViewData.PropertyChanged -= PositionViewData_PropertyChanged;
            }
        }
    }
}
