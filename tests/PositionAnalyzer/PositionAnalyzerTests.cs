/*
 * Tests the position analyzer's non-WPF parts: reading symbol codes by dot-separated field
 * position, the three-state check tree of filter rows, and the positions filter view model run
 * against fake order and symbol services. Each filter test builds its filter through NewFilter,
 * which sets the module's static language support and logger and installs a plain
 * SynchronizationContext first. The test then calls SetClassTypeInfo, waits for the query it
 * records on the fake, and pushes positions under that query's id. It waits on the ItemsSource
 * update event before reading the group rows and the chart parameters. The calls must come in that
 * order, because the positions only count under the query id that SetClassTypeInfo produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PositionAnalyzer.DataStruct;
using PositionAnalyzer.Model;
using PositionAnalyzer.Utility;
using PositionAnalyzer.ViewModels;
using Puzzle.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Culture;
using Xunit;
using Module = PositionAnalyzer.PositionAnalyzerModule;

namespace Client.Tests.PositionAnalyzer
{
    // The analyzer's view model and views are WPF (colours, chart); its symbol parsing, check tree
    // and position filter run here.
    public class PositionAnalyzerTests
    {
        /// <summary>
        /// Joins the keys with dots, so a display text such as "PositionAnalyzer.SelectAll" is just
        /// its key path and assertions can compare keys directly.
        /// </summary>
        private sealed class Texts : ILanguageSupport
        {
            public string GetString(params string[] keys) => string.Join(".", keys);
        }

        [Fact]
        public void ASymbolIsReadByFieldPositionAndADottedStrikeIsKeptWhole()
        {
            // The code splits on dots after "TC", and the test expects fields one to six to become
            // Type, Exchange, Variety, Month, CallPut and Strike in that order.
            TCoreSymbolInfo call = GlobalFunction.ParseTCoreSymbol("TC.O.CFFEX.IO.202406.C.3800");
            Assert.Equal(("O", "CFFEX", "IO", "202406", "C", "3800"), (call.Type, call.Exchange, call.Variety, call.Month, call.CallPut, call.Strike));
            // This strike, "2.45", itself contains a dot, and the test expects it to come back
            // whole rather than cut at its dot.
            Assert.Equal("2.45", GlobalFunction.ParseTCoreSymbol("TC.O.SSE.510050.202406.P.2.45").Strike);

            // Fields a code lacks stay null; no code gives no info.
            TCoreSymbolInfo future = GlobalFunction.ParseTCoreSymbol("TC.F.SHFE.rb.202405");
            // A futures code has only five fields, so it ends at the month.
            Assert.Equal("202405", future.Month);
            Assert.Null(future.CallPut);
            Assert.Null(future.Strike);
            // Null and empty input both give null, not an info object with empty fields.
            Assert.Null(GlobalFunction.ParseTCoreSymbol(null));
            Assert.Null(GlobalFunction.ParseTCoreSymbol(""));
        }

        [Fact]
        public void AParentIsCheckedWhenAllItsChildrenAreMixedWhenSomeAndPushesItsOwnStateDown()
        {
            // The parent reads false after its two unchecked children are added, as the assertion
            // below shows.
            var top = new CheckItem(true);
            // Each child is given top as its parent and is also added to top.Child; the test sets
            // up both links.
            var first = new VolShocksFiltersModel(top, false);
            var second = new VolShocksFiltersModel(top, false);
            top.Child.Add(first);
            top.Child.Add(second);
            Assert.False(top.IsChecked);

            first.IsChecked = true;
            // One of two children checked leaves the parent in the mixed state, null.
            Assert.Null(top.IsChecked);
            second.IsChecked = true;
            Assert.True(top.IsChecked);

            // Setting the parent pushes its value down to every child.
            top.IsChecked = false;
            Assert.Equal(new bool?[] { false, false }, new[] { first.IsChecked, second.IsChecked });
            top.IsChecked = true;
            Assert.Equal(new bool?[] { true, true }, new[] { first.IsChecked, second.IsChecked });
            // After a push-down the children can still change on their own, and unchecking one
            // sets the parent back to mixed.
            second.IsChecked = false;
            Assert.Null(top.IsChecked);
        }

        /// <summary>
        /// A filter over the fakes, as the module builds it, with an event set on each new list.
        /// </summary>
        private static PositionsFilterViewModel NewFilter(Fakes.OrderService orders, Fakes.SymbolInfoService symbols, out AutoResetEvent updated)
        {
            Module.LanguageSupport = new Texts();
            Module.Logger = new CommonLogsFactory().GetInstance();
            // A plain SynchronizationContext posts work to the thread pool, so work the filter
            // posts runs without a WPF dispatcher; it is set before the filter is built.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var filter = new PositionsFilterViewModel(orders, symbols, new Fakes.Sessions());
            // An AutoResetEvent lets each WaitOne consume one Set, so each wait in a test matches
            // one new list.
            var signal = new AutoResetEvent(false);
            filter.ItemsSourceUpdate += _ => signal.Set();
            updated = signal;
            return filter;
        }

        /// <summary>
        /// Two June series (a 3800 call and a 3900 put) and a September 3800 call, all in class IO.
        /// </summary>
        private const string Jun3800 = "TC.O.CFFEX.IO.202406.C.3800", Jun3900 = "TC.O.CFFEX.IO.202406.P.3900", Sep3800 = "TC.O.CFFEX.IO.202409.C.3800";

        [Fact]
        public void PositionsAreGroupedByMonthOrExpiryAndTheCheckedGroupsGoToTheChart()
        {
            var orders = new Fakes.OrderService();
            var symbols = new Fakes.SymbolInfoService();
            var options = new ClassTypeInfo { Code = "IO", SymbolType = SymbolType.Options };
            foreach (var (symbol, month, expiry) in new[] { (Jun3800, "202406", 20240621), (Jun3900, "202406", 20240621), (Sep3800, "202409", 20241018) })
            {
                var info = new OptionSymbolInfo { Symbol = symbol, Month = month };
                options.SymbolInfoHashSet.Add(info);
                symbols.Symbols[symbol] = info;
                // The expiry is written as an int such as 20240621, turned into a string and
                // parsed as yyyyMMdd.
                symbols.Expiries[symbol] = DateTime.ParseExact(expiry.ToString(), "yyyyMMdd", null);
            }
            var filter = NewFilter(orders, symbols, out AutoResetEvent updated);

            // The class queries its positions; the server answers under the query's id.
            filter.SetClassTypeInfo(options);
            // The query may be sent off the test thread, so the test polls until the fake has
            // recorded exactly one.
            Assert.True(SpinWait.SpinUntil(() => orders.PositionQueries.Count == 1, 5000));
            string query = orders.PositionQueries[0];
            // Only the third position passes true as its last argument, and the test waits for the
            // updated list only after that call.
            orders.OnPosition(new Position { Key = "A1", Symbol = Jun3800, Quantity = 2, SumLongQty = 2 }, query, false);
            // A short position: quantity -1 with a short sum of 1.
            orders.OnPosition(new Position { Key = "A1", Symbol = Jun3900, Quantity = -1, SumShortQty = 1 }, query, false);
            orders.OnPosition(new Position { Key = "A1", Symbol = Sep3800, Quantity = 3, SumLongQty = 3 }, query, true);
            Assert.True(updated.WaitOne(5000));

            // By month: the select-all row, then one filter per month, all checked at first.
            Assert.Equal(new[] { "PositionAnalyzer.SelectAll", "202406", "202409" }, filter.ItemsSource.Select(i => i.Display));
            // The select-all row reads checked because every month row starts checked.
            Assert.True(filter.ItemsSource[0].IsChecked);
            var june = (VolShocksFiltersModel)filter.ItemsSource[1];
            june.VolShocks = 5;
            // Unchecking September keeps Sep3800 out of the chart parameters.
            filter.ItemsSource[2].IsChecked = false;
            // Result blocks until the task returns the map of symbol to chart parameters.
            Dictionary<string, List<QuerySymbolParameters>> chart = filter.GetSymbolParameter().Result;
            // A shocked group's positions go plain, shocked up and shocked down.
            Assert.Equal(new[] { Jun3800, Jun3900 }, chart.Keys.OrderBy(k => k));
            // With a shock of 5, Jun3800 gives three entries that all keep quantity 2: (0, 2)
            // plain, (5, 2) shocked up and (-5, 2) shocked down.
            Assert.Equal(new[] { (0, 2), (5, 2), (-5, 2) }, chart[Jun3800].Select(p => (p.VolShock, p.Quantity)));

            // By expiry: the groups are the expiry's year and month (the September series expires in
            // October).
            filter.FiltersGroupType = FiltersGroupTypeEnum.ExpirationDate;
            Assert.True(updated.WaitOne(5000));
            // Both June series expire on 20240621, giving 202406, and the September series expires
            // on 20241018, giving 202410.
            Assert.Equal(new[] { "PositionAnalyzer.SelectAll", "202406", "202410" }, filter.ItemsSource.Select(i => i.Display));
            filter.Release();
        }

        [Fact]
        public void SwitchingToAClassWithNoPositionsTakesTheOldClassGroupsOffTheChart()
        {
            var orders = new Fakes.OrderService();
            var symbols = new Fakes.SymbolInfoService();
            var options = new ClassTypeInfo { Code = "IO", SymbolType = SymbolType.Options };
            var info = new OptionSymbolInfo { Symbol = Jun3800, Month = "202406" };
            options.SymbolInfoHashSet.Add(info);
            symbols.Symbols[Jun3800] = info;
            var filter = NewFilter(orders, symbols, out AutoResetEvent updated);
            filter.SetClassTypeInfo(options);
            Assert.True(SpinWait.SpinUntil(() => orders.PositionQueries.Count == 1, 5000));
            // One position, sent as the final one.
            orders.OnPosition(new Position { Key = "A1", Symbol = Jun3800, Quantity = 2, SumLongQty = 2 }, orders.PositionQueries[0], true);
            Assert.True(updated.WaitOne(5000));
            // The select-all row plus one row for 202406.
            Assert.Equal(2, filter.ItemsSource.Count);

            // The server answers a query that finds no position with nothing at all.
            var other = new ClassTypeInfo { Code = "HO", SymbolType = SymbolType.Options };
            // This symbol is not registered in the symbol fake, and no position is pushed for the
            // new class's query.
            other.SymbolInfoHashSet.Add(new OptionSymbolInfo { Symbol = "TC.O.CFFEX.HO.202406.C.2500", Month = "202406" });
            filter.SetClassTypeInfo(other);
            // An update still arrives, and it clears the list entirely, with no select-all row
            // left.
            Assert.True(updated.WaitOne(5000));
            Assert.Empty(filter.ItemsSource);
            // The IO groups no longer reach the chart either.
            Assert.Empty(filter.GetSymbolParameter().Result);
            filter.Release();
        }
    }
}
