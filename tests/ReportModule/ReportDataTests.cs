/*
 * Checks which action buttons a ReportData row enables from its ExecutionReport: by exec type, by
 * the quantity left, and for a stock by lot size.
 */
using Puzzle.Predefine.Domains.Services.Order;
using ReportModule;
using Xunit;

namespace Client.Tests.ReportModule
{
    // The report view and its view model are WPF; a report row and the buttons it enables run here.
    public class ReportDataTests
    {
        /// <summary>
        /// Builds a report with the given exec type and quantity left, on a futures symbol unless
        /// another is passed.
        /// </summary>
        private static ExecutionReport Report(int execType, int leavesQty, string symbol = "TC.F.CFFEX.IF.202612")
        {
            // BSType and OpenClose that read no resource text (the texts need the WPF application).
            return new ExecutionReport
            {
                Symbol = symbol,
                ExecType = execType,
                LeavesQty = leavesQty,
                BSType = BSType.Undefined,
                OpenClose = OpenCloseType.Unknown,
                ReportID = "R1",
            };
        }

        /// <summary>
        /// Each row pairs an exec type with its expected cancel, market, activate and park flags;
        /// types 8 and 22 enable none.
        /// </summary>
        [Theory]
        // exec type, cancel, market, activate, park
        [InlineData(0, true, true, false, false)]
        [InlineData(13, true, true, false, true)]
        [InlineData(31, true, false, true, false)]
        [InlineData(8, false, false, false, false)]
        [InlineData(22, false, false, false, false)]
        public void A_row_enables_the_buttons_of_its_exec_type(int execType, bool cancel, bool market, bool activate, bool park)
        {
            var row = new ReportData(Report(execType, 5));

            Assert.Equal(cancel, row.CancelBtnEnable);
            Assert.Equal(market, row.MarketBtnEnable);
            Assert.Equal(activate, row.ActivateBtnEnable);
            Assert.Equal(park, row.ParkBtnEnable);
        }

        [Fact]
        public void Nothing_left_disables_cancel_and_market_also_on_a_later_report()
        {
            Assert.False(new ReportData(Report(0, 0)).CancelBtnEnable);

            var row = new ReportData(Report(0, 5));
            // A later report with nothing left turns cancel and market off on the existing row.
            row.UpdateData(Report(2, 0));

            Assert.False(row.CancelBtnEnable);
            Assert.False(row.MarketBtnEnable);
        }

        [Fact]
        public void A_stock_goes_to_market_only_in_lots_of_100()
        {
            // 300 left is three lots of 100 and may go to market; 250 is not whole lots, yet can
            // still be cancelled.
            var lots = new ReportData(Report(0, 300, "TC.S.SSE.600000"));
            var oddLot = new ReportData(Report(0, 250, "TC.S.SSE.600000"));

            Assert.True(lots.MarketBtnEnable);
            Assert.False(oddLot.MarketBtnEnable);
            Assert.True(oddLot.CancelBtnEnable);
        }
    }
}
