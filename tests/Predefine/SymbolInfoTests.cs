/*
 * Checks the quote symbol types: equality and the type factory, the display text and quote depth,
 * and the hot contract a future makes from itself by putting a given word in place of its month in
 * both symbol and name.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Xunit;

namespace Client.Tests.Predefine
{
    public class SymbolInfoTests
    {
        [Fact]
        public void SymbolInfosAreEqualByTheirSymbolAndMadeByTheirType()
        {
            var a = new OptionSymbolInfo { Symbol = "TC.O.TWF.TXO.202406.C.20000", Name = "a" };
            var b = new OptionSymbolInfo { Symbol = "TC.O.TWF.TXO.202406.C.20000", Name = "b" };
            var c = new OptionSymbolInfo { Symbol = "TC.O.TWF.TXO.202406.P.20000" };

            // a and b differ only in Name and are equal; c differs only in the call/put letter and
            // is not.
            Assert.True(a.Equals(b));
            Assert.False(a.Equals(c));
            Assert.IsType<StockSymbolInfo>(SymbolInfoBase.CreateSymbolInfo(SymbolType.Stock));
            Assert.IsType<FutureSymbolInfo>(SymbolInfoBase.CreateSymbolInfo(SymbolType.Futures));
            Assert.IsType<OptionSymbolInfo>(SymbolInfoBase.CreateSymbolInfo(SymbolType.Options));
            // SymbolType.Undefined has no type of its own, so the factory gives null.
            Assert.Null(SymbolInfoBase.CreateSymbolInfo(SymbolType.Undefined));
        }

        [Fact]
        public void DisplayTextsDropThePrefixAndShortenTheMonthAndDepthFollowsTheExchange()
        {
            var stock = new StockSymbolInfo { Symbol = "TC.S.SSE.600000" };
            var future = new FutureSymbolInfo { Symbol = "TC.F.TWF.FITX.202406", Month = "202406" };

            // The first two dot parts are dropped, and the future's month 202406 shows as 2406.
            Assert.Equal("SSE.600000", stock.DisplayContract);
            Assert.Equal("TWF.FITX.2406", future.DisplayContract);
            Assert.Equal(10, stock.QuoteCount);
            future.ExchangeInfo = new ExchangeInfo { Code = "twf" };
            // The exchange code twf, here in lower case, cuts the depth from the default 10 to 5,
            // while NYSE leaves it at 10.
            Assert.Equal(5, future.QuoteCount);
            stock.ExchangeInfo = new ExchangeInfo { Code = "NYSE" };
            Assert.Equal(10, stock.QuoteCount);
        }

        [Fact]
        public void AHotContractReplacesTheMonthInSymbolAndName()
        {
            var full = new FutureSymbolInfo { Symbol = "TC.F.TWF.FITX.202406", Month = "202406", Name = "FITX 202406" };
            var hot = full.CreateVirtualSettlementSymbolInfo("HOT");

            Assert.Equal("TC.F.TWF.FITX.HOT", hot.Symbol);
            Assert.Equal("FITX HOT", hot.Name);
            // The full contract keeps the hot copy it made and then counts as hot itself.
            Assert.Same(hot, full.HotSymbolInfo);
            Assert.True(full.IsHot);
            Assert.Equal(SymbolType.Futures, hot.SymbolType);

            // A name with the month written short, 2406, is replaced too, as is one that writes
            // the month as a digit followed by 月.
            var shortYear = new FutureSymbolInfo { Symbol = "TC.F.TWF.FITX.202406", Month = "202406", Name = "FITX 2406" };
            Assert.Equal("FITX HOT", shortYear.CreateVirtualSettlementSymbolInfo("HOT").Name);
            var chinese = new FutureSymbolInfo { Symbol = "TC.F.TWF.FITX.202406", Month = "202406", Name = "台指6月" };
            Assert.Equal("台指HOT", chinese.CreateVirtualSettlementSymbolInfo("HOT").Name);
        }
    }
}
