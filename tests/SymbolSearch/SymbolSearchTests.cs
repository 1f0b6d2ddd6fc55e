/*
 * A fake ISymbolInfoService holds 25 TXO call options and one future, pages its matches, and
 * records each lookup as "page||count||filter". That lets the tests read how often and how
 * SymbolSearchControlViewModel asks. The tests drive the view model through SearchText, its page
 * and item commands and SelectedSymbolInfo, checking page lists, selection, that a pick closes the
 * list, and when no lookup is made. A last test checks how an item's header is cut from its
 * symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolSearch.ViewModels;
using Xunit;

namespace Client.Tests.SymbolSearch
{
    // The control and its extend panel are WPF; the search box's view model and the items' header
    // rule run here.
    public class SymbolSearchTests
    {
        /// <summary>
        /// The symbol service's lookup over a fixed list: the symbols containing the filter, a page
        /// of getCount from pageIndex, with the count of all matches. Nothing else is asked of it.
        /// </summary>
        private sealed class FakeSymbolInfoService : ISymbolInfoService
        {
            private readonly List<SymbolInfoBase> symbols;
            public readonly List<string> Requests = new List<string>();

            public FakeSymbolInfoService(IEnumerable<SymbolInfoBase> symbols)
            {
                this.symbols = symbols.ToList();
            }

            public SymbolLookupStruct SymbolLookup(int pageIndex, int getCount, string filterString)
            {
                // The request is recorded before matching, so lookups that find nothing are
                // counted too.
                Requests.Add($"{pageIndex}||{getCount}||{filterString}");
                // Matching is an ordinal Contains on Symbol, not Name. "TXO" matches the 25
                // options and not the FITX future.
                var matches = symbols.Where(s => s.Symbol.Contains(filterString)).ToList();
                var result = new SymbolLookupStruct { PageIndex = pageIndex, TotalCount = matches.Count };
                // With 10 per page, page 2 skips 20 matches and returns the last 5, strikes 22000
                // to 22400.
                result.SymbolList.AddRange(matches.Skip(pageIndex * getCount).Take(getCount));
                return result;
            }

            /// <summary>
            /// The event accessors drop every handler, so these events are never raised.
            /// </summary>
            public event Action ServiceReady { add { } remove { } }
            public event Action SymbolInfoUpdate { add { } remove { } }
            public bool IsSymbolInfoServiceReady => true;
            public List<ExchangeInfo> GetAllExchangeInfos() => throw new NotSupportedException();
            public List<ExchangeInfo> GetExchangeInfos(SymbolType symbolType) => throw new NotSupportedException();
            public List<ClassTypeInfo> GetAllClassInfos() => throw new NotSupportedException();
            public List<ClassTypeInfo> GetClassInfos(SymbolType symbolType) => throw new NotSupportedException();
            public string GetExpirationDate(string symbol) => throw new NotSupportedException();
            public DateTime GetExpirationDateByDateTime(string symbol) => throw new NotSupportedException();
            public string GetUnderlying(string symbol) => throw new NotSupportedException();
            public string GetUnderlyingF(string symbol) => throw new NotSupportedException();
            public ClassTypeInfo GetClassTypeInfo(string exchangeCode, string classTypeInfoCode, string symbolType) => throw new NotSupportedException();
            public SymbolInfoBase GetSymbolInfo(string symbol) => throw new NotSupportedException();
            public decimal GetFactor(string symbol) => throw new NotSupportedException();
            public decimal GetTickSize(string symbol) => throw new NotSupportedException();
            public string GetADJ(string symbol) => throw new NotSupportedException();
            public bool IsHot(SymbolInfoBase symbolInfoBase) => throw new NotSupportedException();
        }

        private static FakeSymbolInfoService Service()
        {
            // 25 strikes match "TXO"; one future does not.
            var symbols = Enumerable.Range(0, 25)
                .Select(i => (SymbolInfoBase)new OptionSymbolInfo { Symbol = "TC.O.TWF.TXO.202406.C." + (20000 + i * 100), Name = "TXO C" + (20000 + i * 100) })
                .Append(new FutureSymbolInfo { Symbol = "TC.F.TWF.FITX.202406", Name = "FITX 2406" });
            return new FakeSymbolInfoService(symbols);
        }

        [Fact]
        public void TypedTextIsLookedUpAPageAtATimeAndAPickClosesTheListShowingItsName()
        {
            var service = Service();
            var viewModel = new SymbolSearchControlViewModel(service);

            viewModel.SearchText = "TXO";

            Assert.Equal("0||10||TXO", service.Requests.Single());
            // 25 matches at 10 per page give three pages, listed from 1.
            Assert.Equal(new[] { 1, 2, 3 }, viewModel.PageList);
            Assert.Equal(10, viewModel.SymbolList.Count);
            Assert.True(viewModel.IsOpen);
            Assert.Same(viewModel.SymbolList[0], viewModel.SelectedItem);

            viewModel.NextSymbolCommand.Execute();
            Assert.Same(viewModel.SymbolList[1], viewModel.SelectedItem);
            viewModel.PreviousSymbolCommand.Execute();
            // Going back twice from the second item stops at the first; the selection does not go
            // before index 0.
            viewModel.PreviousSymbolCommand.Execute();
            Assert.Same(viewModel.SymbolList[0], viewModel.SelectedItem);

            viewModel.NextPageCommand.Execute();
            // Each move to a new page makes a lookup, bringing the count to 3. Page index 2 starts
            // at 20000 + 20 × 100 = 22000.
            viewModel.NextPageCommand.Execute();
            Assert.Equal(2, viewModel.PageIndex);
            Assert.Equal("TC.O.TWF.TXO.202406.C.22000", viewModel.SymbolList[0].Symbol);
            Assert.Equal(5, viewModel.SymbolList.Count);
            // On the last page a further next-page neither moves nor looks up.
            viewModel.NextPageCommand.Execute();
            Assert.Equal(2, viewModel.PageIndex);
            Assert.Equal(3, service.Requests.Count);

            viewModel.PageIndex = 0;
            // At index 0, previous-page stays at 0.
            viewModel.PreviousPageCommand.Execute();
            Assert.Equal(0, viewModel.PageIndex);
            Assert.Equal("TC.O.TWF.TXO.202406.C.20000", viewModel.SymbolList[0].Symbol);

            var picked = viewModel.SymbolList[3];
            viewModel.SelectedSymbolInfo = picked;
            Assert.False(viewModel.IsOpen);
            // The pick writes its name, not its symbol, into the box: index 3 on page 0 is strike
            // 20000 + 3 × 100 = 20300.
            Assert.Equal("TXO C20300", viewModel.SearchText);
            Assert.Equal(4, service.Requests.Count);
        }

        [Fact]
        public void TextThatMatchesNothingLeavesTheListEmptyAndClosed()
        {
            var service = Service();
            var viewModel = new SymbolSearchControlViewModel(service);

            viewModel.SearchText = "TXO";
            viewModel.SearchText = "NONE";

            // The new text starts again from page 0.
            Assert.Equal("0||10||NONE", service.Requests.Last());
            Assert.Empty(viewModel.SymbolList);
            Assert.Empty(viewModel.PageList);
            Assert.Null(viewModel.SelectedItem);
            // With zero matches there are no items, no pages and no selection, and the list stays
            // closed.
            Assert.False(viewModel.IsOpen);
            viewModel.NextPageCommand.Execute();
            viewModel.SearchText = "";
            // Only "TXO" and "NONE" were looked up: next-page with no results and clearing the
            // text make no request.
            Assert.Equal(2, service.Requests.Count);
        }

        [Fact]
        public void AnItemsHeaderDropsTheFirstTwoPartsOfItsSymbol()
        {
            var item = new SymbolItemViewModel { Symbol = "TC.F.X.Y.202406" };
            // "TC" and "F" are dropped and the rest of the symbol is kept as it is.
            Assert.Equal("X.Y.202406", item.Header);

            item.Symbol = "TC.F";
            // A symbol with only two parts leaves nothing, so the header is empty; a null symbol
            // also gives an empty header rather than throwing.
            Assert.Equal("", item.Header);
            item.Symbol = null;
            Assert.Equal("", item.Header);
        }
    }
}
