/*
 * Mirrors the shown fields of a fill as change-notifying properties. The constructor fixes
 * ReportID once and fills everything else through UpdateData. A later fill for the same row goes
 * through UpdateData again and overwrites those fields, which then notify the grid.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;

namespace FilledReportModule.ViewModels
{
    /// <summary>
    /// One row of the filled-report grid, built from a fill and refreshed by later fills of the
    /// same ReportID.
    /// </summary>
    public class ReportData : BindableBase
    {
        /// <summary>
        /// The constructor reuses UpdateData, so the first fill and later fills set the same fields
        /// in the same way.
        /// </summary>
        public ReportData(FilledReport fr)
        {
            ReportID = fr.ReportID;
            UpdateData(fr);
        }

        /// <summary>
        /// ReportID is get-only, so it cannot change after construction. It is the one field that
        /// UpdateData leaves alone.
        /// </summary>
        public string ReportID { get; }

        private string _orderID;
        /// <summary>
        /// Prism's SetProperty stores the value and raises PropertyChanged only when the new value
        /// differs from the old one.
        /// </summary>
        public string OrderID { get { return _orderID; } set { SetProperty(ref _orderID, value); } }

        private string _showAccount;
        public string ShowAccount { get { return _showAccount; } set { SetProperty(ref _showAccount, value); } }

        private string _productName;
        public string ProductName { get { return _productName; } set { SetProperty(ref _productName, value); } }

        private string _exchange;
        public string Exchange { get { return _exchange; } set { SetProperty(ref _exchange, value); } }

        private BSType _bsType;
        public BSType BSType { get { return _bsType; } set { SetProperty(ref _bsType, value); } }

        private string _matchPriceString;
        public string MatchPriceString { get { return _matchPriceString; } set { SetProperty(ref _matchPriceString, value); } }

        private int _matchQty;
        public int MatchQty { get { return _matchQty; } set { SetProperty(ref _matchQty, value); } }

        private string _positionEffectString;
        public string PositionEffectString { get { return _positionEffectString; } set { SetProperty(ref _positionEffectString, value); } }

        private string _transactDate;
        public string TransactDate { get { return _transactDate; } set { SetProperty(ref _transactDate, value); } }

        private string _transactTime;
        public string TransactTime { get { return _transactTime; } set { SetProperty(ref _transactTime, value); } }

        /// <summary>
        /// Each field takes the new fill's value as is, with no merging: a later fill with MatchQty
        /// 5 replaces 3 with 5 instead of giving 8. Fields whose values are unchanged raise no
        /// notification, so a repeated identical fill causes no grid updates.
        /// </summary>
        public void UpdateData(FilledReport fr)
        {
            OrderID = fr.OrderID;
            ShowAccount = fr.ShowAccount;
            ProductName = fr.ProductName;
            Exchange = fr.Exchange;
            BSType = fr.BSType;
            MatchPriceString = fr.MatchPriceString;
            MatchQty = fr.MatchQty;
            PositionEffectString = fr.PositionEffectString;
            TransactDate = fr.TransactDate;
            TransactTime = fr.TransactTime;
        }
    }
}
