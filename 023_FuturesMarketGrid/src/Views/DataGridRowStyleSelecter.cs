/*
 * Chooses a row style by item type: GroupItemModel rows get GroupStyle, QuoteItemModel rows get
 * NormalStyle, and any other item falls back to the base selector.
 */
using FuturesMarketGrid.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace FuturesMarketGrid.Views
{
    public class DataGridRowStyleSelecter : StyleSelector
    {
        public Style GroupStyle { get; set; } 
        public Style NormalStyle { get; set; }
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Both styles are expected to be set in XAML before any row is styled.
            System.Diagnostics.Debug.Assert(GroupStyle != null && NormalStyle != null);
            if (item is GroupItemModel)
            {
                return GroupStyle;
            }
            else if (item is QuoteItemModel)
            {
                return NormalStyle;
            }
            return base.SelectStyle(item, container);
        }
    }
}
