using System.IO;
using Client.Tests.I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using StrategyOrder;
using Xunit;

namespace Client.Tests.StrategyOrder
{
    // The strategy order's legs (SymbolItem) hold WPF combo box items and its view model holds the
    // view, so sending, cancelling and chasing cannot run here; the account and symbol rules
    // every send rests on are tested (Common is 012's too).
    [Collection("I4Framework")]
    public class StrategyOrderCommonTests
    {
        [Fact]
        public void ALegTakesTheAccountSetForItsExchangeAndKind()
        {
            string file = Common.file;
            using (var folder = new FrameworkTestFolder())
            {
                try
                {
                    Common.file = Path.Combine(folder.Root, "OrderStrategy.ini");
                    File.WriteAllText(Common.file, "[ACCOUNT]\r\nSSE.FO=B1-A1\r\nCFFEX.F=B9-A9\r\n");
                    var account = new TradingAccount { BrokerId = "B1", AccountId = "A1" };
                    Common.list_tradingAccount.Clear();
                    Common.list_tradingAccount.Add(new TradingAccount { BrokerId = "B1", AccountId = "A2" });
                    Common.list_tradingAccount.Add(account);

                    // SSE futures and options share one setting.
                    Assert.Same(account, Common.GetAccount("TC.O.SSE.510050.202406.C.3"));
                    Assert.Same(account, Common.GetAccount("TC.F.SSE.510050.202406"));
                    // No setting for SSE stocks, an unknown prefix, a setting naming no account.
                    Assert.Null(Common.GetAccount("TC.S.SSE.600000"));
                    Assert.Null(Common.GetAccount("TC.F.CME.ES.202406"));
                    Assert.Null(Common.GetAccount("TC.F.CFFEX.IF.202406"));
                }
                finally
                {
                    Common.file = file;
                    Common.list_tradingAccount.Clear();
                }
            }
        }

        [Fact]
        public void OnlyAHotSymbolIsConverted()
        {
            Assert.Equal("TC.F.CFFEX.IF", Common.ConvertFromHOT("TC.F.CFFEX.IF"));
            Assert.Equal("TC.F.CFFEX.IF.202406", Common.ConvertFromHOT("TC.F.CFFEX.IF.202406"));
            Assert.Equal("TC.F.CFFEX.IF.HOT3", Common.ConvertFromHOT("TC.F.CFFEX.IF.HOT3"));
        }
    }
}
