/*
 * Extends the base position row with one flag, IsShowDetail; the constructor hands the services,
 * key and summary-row source unchanged to the base.
 */
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace PositionModule.DataStruct
{
    /// <summary>
    /// A position row of the grid; the selected one shows its details (IsShowDetail).
    /// </summary>
    public class DetailPositionViewData : PositionViewData
    {
        /// <summary>
        /// DefaultPositionView.Feed builds one of these for each new position key and passes itself
        /// as isShowSummaryRow.
        /// </summary>
        public DetailPositionViewData(IQuoteService quoteService, IOrderService orderService, string key, global::PositionModule.Interface.IIsShowSummaryRow isShowSummaryRow)
            : base(quoteService, orderService, key, isShowSummaryRow)
        {
        }

        bool isShowDetail;
        /// <summary>是否显示明细</summary>
        public bool IsShowDetail
        {
            get { return isShowDetail; }
            set
            {
                // A repeated set returns here, so bindings get no change notice.
                if (isShowDetail == value) return;
                isShowDetail = value;
                RaisePropertyChanged();
            }
        }
    }
}
