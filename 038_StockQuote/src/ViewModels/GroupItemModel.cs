using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace StockQuote.ViewModels
{
    /// <summary>
    /// Header row of one variety. It keeps its contracts' rows and shows them in the board's
    /// ItemsSource right under itself while expanded; collapsing takes them out. GroupName and
    /// IsExpanded are 023's group row, so 023's row style selector knows it as a group.
    /// </summary>
    public class GroupItemModel : FuturesMarketGrid.ViewModels.GroupItemModel
    {
        private readonly ObservableCollection<BindableBase> itemsSource;
        private readonly List<QuoteItemModel> quoteItems = new List<QuoteItemModel>();

        public GroupItemModel(ObservableCollection<BindableBase> itemsSource)
        {
            this.itemsSource = itemsSource;
            PropertyChanged += OnPropertyChanged;
        }

        public void AddQuoteItem(QuoteItemModel quoteItem)
        {
            quoteItems.Add(quoteItem);
            if (IsExpanded)
            {
                itemsSource.Insert(itemsSource.IndexOf(this) + quoteItems.Count, quoteItem);
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IsExpanded))
            {
                return;
            }
            if (IsExpanded)
            {
                int index = itemsSource.IndexOf(this);
                for (int i = 0; i < quoteItems.Count; i++)
                {
                    itemsSource.Insert(index + 1 + i, quoteItems[i]);
                }
            }
            else
            {
                foreach (var quoteItem in quoteItems)
                {
                    itemsSource.Remove(quoteItem);
                }
            }
        }
    }
}
