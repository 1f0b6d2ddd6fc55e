using NewOrderBox;
using TCTradeWrapperAPILib;
using Xunit;
using static I4Framework.Define;

namespace Client.Tests.NewOrderBox
{
    /// <summary>
    /// What the order box (NewOrderBox, also inside FastOrderBox's window) sends through the trade
    /// client. The box itself is a WPF control and is followed through the code.
    /// </summary>
    public class OrderBoxSendTests
    {
        const string Future = "TC.F.TWF.FITX.202406";

        private static CTCTradeAPIEx TradeClientWithAccount()
        {
            CTCTradeAPIEx trade = new CTCTradeAPIEx();
            trade.PushAccountData(1, "", new ADIAccount { BrokerID = "B1", Account = "A1", Status = 2 });
            return trade;
        }

        private static RPTReports Reports(CTCTradeAPIEx trade)
        {
            RPTReports reports = new RPTReports();
            trade.GetReportData(3, "", reports);
            return reports;
        }

        [Fact]
        public void NewOrderBoxSendsALimitOrderAtTheTradePriceOfItsDisplayPrice()
        {
            CTCTradeAPIEx trade = TradeClientWithAccount();

            int ret = OrderBoxSend.Send(trade, (int)OrderBoxType.New, "B1", "A1", Future, (int)ADISide.Sell, 2, "17000.5", 1);

            Assert.Equal(1, ret);
            RPTExecutionReport report = new RPTExecutionReport();
            Assert.Equal(1, trade.GetReportData(0, Reports(trade).GetReportID(0), report));
            Assert.Equal((int)ADIOrderType.Lmt, report.OrderType);
            Assert.Equal(global::TCoreAPI.Util.ConvertToTrade(Future, "17000.5"), report.Price);
            Assert.Equal((int)ADISide.Sell, report.Side);
            Assert.Equal(2, report.OrderQty);
        }

        [Fact]
        public void APriceThatIsNoNumberIsRefusedAndNothingIsSent()
        {
            CTCTradeAPIEx trade = TradeClientWithAccount();

            int ret = OrderBoxSend.Send(trade, (int)OrderBoxType.New, "B1", "A1", Future, (int)ADISide.Buy, 1, "abc", 1);

            Assert.Equal(OrderBoxSend.NoPrice, ret);
            Assert.Equal(0, Reports(trade).Count);
        }

        [Fact]
        public void AnExerciseBoxAsksForTheExerciseAndPlacesNoOrder()
        {
            CTCTradeAPIEx trade = TradeClientWithAccount();

            // The order manager opens it on an option position with the sell side and no price.
            int ret = OrderBoxSend.Send(trade, (int)OrderBoxType.Exercise, "B1", "A1", "TC.O.SSE.510050.202406.C.3", (int)ADISide.Sell, 3, "", 3);

            Assert.True(ret >= 0);
            Assert.Equal(0, Reports(trade).Count);
        }

        [Fact]
        public void TheSideIsReadAsEachCallerPassesIt()
        {
            // The option sheets (option true): 1 buy, 2 sell, 0 none.
            Assert.False(OrderBoxSend.IsSell(1, true));
            Assert.True(OrderBoxSend.IsSell(2, true));
            Assert.False(OrderBoxSend.IsSell(0, true));
            // The order manager: Define.SideEnum, where cover buys back a short.
            Assert.True(OrderBoxSend.IsSell((int)SideEnum.Sell, false));
            Assert.False(OrderBoxSend.IsSell((int)SideEnum.Buy, false));
            Assert.False(OrderBoxSend.IsSell((int)SideEnum.Cover, false));
        }
    }
}
