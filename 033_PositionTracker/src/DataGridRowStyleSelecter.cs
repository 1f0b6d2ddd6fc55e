using System.Windows;
using System.Windows.Controls;

namespace PositionTracker
{
    /// <summary>
    /// DataGrid Group용 Style Selector Class
    /// </summary>
    public class DataGridRowStyleSelecter : StyleSelector
    {
        // Group Style 정의
        public Style GroupStyle
        {
            // Left null unless set, typically from XAML; a null style leaves the row with its
            // default look.
            get;
            set;
        }
        // Normal Style 정의
        public Style NormalStyle
        {
            get;
            set;
        }

        // StyleSelector의 Style을 선택
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Only PositionData items are styled here; any other item type falls through to the
            // base selector.
            PositionData pd = item as PositionData;
            if (pd != null)
            {
                // IsGroup marks a grouped summary row, which takes GroupStyle; every other
                // PositionData row takes NormalStyle.
                if (pd.IsGroup)
                {
                    return GroupStyle;
                }
                else
                {
                    return NormalStyle;
                }
            }
            // Fallback for items that are not PositionData, so the selector never forces either
            // style onto a foreign item.
            return base.SelectStyle(item, container);
        }

    } // class DataGridRowStyleSelecter
} // namespace PositionTracker
