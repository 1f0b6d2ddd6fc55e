/*
 * Picks a row style per item: GroupStyle for GroupItemModel headers, NormalStyle for
 * QuoteItemModel rows, and the base StyleSelector result otherwise; an unset property yields null.
 */
using StockQuote.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace StockQuote.Views
{
    public class DataGridRowStyleSelecter : StyleSelector
    {
        public Style GroupStyle { get; set; }
        public Style NormalStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is GroupItemModel)
            {
                return GroupStyle;
            }
            if (item is QuoteItemModel)
            {
                return NormalStyle;
            }
            return base.SelectStyle(item, container);
        }
    }
}
