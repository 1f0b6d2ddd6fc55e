/*
 * Checks two order records: a per-symbol summary row that folds later fills into running buy
 * totals, and a position refreshed from its own clone.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Xunit;

namespace Client.Tests.Predefine
{
    public class OrderRecordTests
    {
        [Fact]
        public void ASymbolsSummaryRowPricesItsFillsAtTheirAverageInTheFeedsUnit()
        {
            // Two buys, 10 at 100 and 30 at 104, in the feed's unit (10^10 a point): 103 on average.
            var first = new FilledReportSummary(new FilledReport { Symbol = "TC.F.TWF.FITX.202406", BSType = BSType.Buy, MatchPrice = 1000000000000L, MatchQty = 10 });
            // The row built with SummaryEnum.Symbol starts from the first fill, and the second
            // fill is then added to it.
            var row = new FilledReportSummary(first, SummaryEnum.Symbol);
            row.SumTheNewReport(new FilledReportSummary(new FilledReport { Symbol = "TC.F.TWF.FITX.202406", BSType = BSType.Buy, MatchPrice = 1040000000000L, MatchQty = 30 }));

            Assert.Equal(40, row.MatchBuyQty);
            // (10 × 100 + 30 × 104) / 40 = 103, which is 1030000000000 in the feed's unit.
            Assert.Equal(1030000000000L, row.MatchBuyPrice);
        }

        [Fact]
        public void APositionUpdatedFromItsOwnCopyKeepsItsDetailRows()
        {
            var position = new Position();
            position.DetailData.Add(new Position());
            position.DetailData.Add(new Position());

            // The clone carries the same two detail rows, so the count must stay 2 after the
            // update, neither lost nor doubled.
            position.update(position.clone());

            Assert.Equal(2, position.DetailData.Count);
        }
    }
}
