/*
 * Tests a position row and the close-percent choices against services made by a RealProxy fake
 * that only stores and returns property values. A row reaches its quotes through a handler it sets
 * on the fake IQuoteService. When the test calls quotes.Service.OnQuoteData, it reads that stored
 * handler back and invokes it. Send marks the row with a sentinel value and polls until the row's
 * handling clears it, so every assertion runs after the quote is fully handled. The second test
 * holds one quote's handling part-way through to check that a later quote is not overwritten by an
 * earlier one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using PositionModule.DataStruct;
using PositionModule.ViewModels;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Xunit;

namespace Client.Tests.PositionModule
{
    // The position view and its view model are WPF; a position row and the close-percent choices
    // run here.
    public class PositionModuleTests
    {
        /// <summary>
        /// A service of 027's interface that keeps what is set on its properties (the handlers a
        /// row hooks up) and answers nothing else.
        /// </summary>
        private sealed class FakeService<T> : RealProxy
        {
            /// <summary>
            /// Keyed by property name without its "set_" or "get_" prefix.
            /// </summary>
            private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

            public FakeService() : base(typeof(T))
            {
            }

            public T Service => (T)GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                // A setter arrives as set_Name with the value in Args[0] and a getter as get_Name;
                // an unset property and any other call give null.
                if (call.MethodName.StartsWith("set_"))
                    properties[call.MethodName.Substring(4)] = call.Args[0];
                else if (call.MethodName.StartsWith("get_"))
                    properties.TryGetValue(call.MethodName.Substring(4), out result);
                // Returns the result with no out arguments, under the caller's call context.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private sealed class Texts : ILanguageSupport
        {
            /// <summary>
            /// Returns " lots" for the lot key and "Close " for every other key, which the
            /// description "Close (25%)" below begins with.
            /// </summary>
            public string GetString(params string[] keys) => keys[0] == "PositionModule.Button.Lot" ? " lots" : "Close ";
        }

        /// <summary>
        /// The price is given both as a number in hundredths and as its display string.
        /// </summary>
        private static QuoteData Quote(long price, string text)
        {
            return new QuoteData("TC.F.CFFEX.IF.202612", SymbolType.Futures) { TradingPrice = price, TradingPriceString = text, MidPriceString = "-" };
        }

        /// <summary>Sends a quote to the rows and waits until the row has handled it.</summary>
        private static void Send(IQuoteService quotes, PositionViewData row, QuoteData quote)
        {
            // The row ends its handling by clearing the mid-price tail (this quote has no mid price).
            row.MidPriceChange = "pending";
            quotes.OnQuoteData(quote.Symbol, quote);
            var watch = Stopwatch.StartNew();
            while (row.MidPriceChange != "" && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(5);
            Assert.Equal("", row.MidPriceChange);
        }

        [Fact]
        public void A_price_change_shows_the_changed_tail_and_its_direction()
        {
            var quotes = new FakeService<IQuoteService>();
            var orders = new FakeService<IOrderService>();
            // The row's symbol matches the quote's, and the row is given both fakes so it can
            // store its handlers on them.
            var row = new PositionViewData(quotes.Service, orders.Service, "IF-1", null) { Symbol = "TC.F.CFFEX.IF.202612" };

            // The first quote only sets the baseline.
            Send(quotes.Service, row, Quote(10125, "101.25"));
            // The baseline quote leaves the changed tail null and the colour at 0.
            Assert.Null(row.TradingPriceChange);
            Assert.Equal(0, row.ColorTrade2);

            Send(quotes.Service, row, Quote(10135, "101.35"));
            // 101.25 to 101.35 first differ at the fifth character, so the tail is "35"; a rise
            // gives colour 1.
            Assert.Equal("35", row.TradingPriceChange);
            Assert.Equal(1, row.ColorTrade2);

            // Lengths differ: the whole new price is the tail.
            Send(quotes.Service, row, Quote(9950, "99.5"));
            Send(quotes.Service, row, Quote(10050, "100.5"));
            Assert.Equal("100.5", row.TradingPriceChange);
            Assert.Equal(1, row.ColorTrade2);

            // 100.5 to 100.4 differ only in the last character, giving "4"; a fall gives colour 2.
            Send(quotes.Service, row, Quote(10040, "100.4"));
            Assert.Equal("4", row.TradingPriceChange);
            Assert.Equal(2, row.ColorTrade2);
        }

        [Fact]
        public void Two_quotes_in_quick_succession_leave_the_row_on_the_later_one()
        {
            var quotes = new FakeService<IQuoteService>();
            var orders = new FakeService<IOrderService>();
            var row = new PositionViewData(quotes.Service, orders.Service, "IF-1", null) { Symbol = "TC.F.CFFEX.IF.202612" };
            QuoteData first = Quote(10125, "101.25"), second = Quote(10135, "101.35");
            first.BidString = "101.20";
            second.BidString = "101.30";
            // The first quote's handling is held after its price until the second quote has shown
            // its own price, or for a second.
            var secondShown = new ManualResetEventSlim();
            // The first quote's handling is blocked right after it shows 101.25 until the second
            // quote shows its own price, which makes the second quote overtake the first.
            row.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName != nameof(PositionViewData.TradingPriceString))
                    return;
                if (row.TradingPriceString == "101.25")
                    secondShown.Wait(1000);
                else
                    secondShown.Set();
            };

            quotes.Service.OnQuoteData(first.Symbol, first);
            quotes.Service.OnQuoteData(second.Symbol, second);
            // The second quote's bid shows that its handling got past the price.
            Assert.True(SpinWait.SpinUntil(() => row.BidString == "101.30", 5000), "bid " + row.BidString);
            // Gives the released first handling time to finish before the checks.
            Thread.Sleep(200);

            Assert.Equal("101.35", row.TradingPriceString);
            Assert.Equal("101.30", row.BidString);
        }

        [Fact]
        public void A_position_update_maps_yesterdays_quantities()
        {
            // A row built with no services, used here only through Update.
            var row = new PositionViewData(null, null, "", null);

            // YQty maps to YesterdayQty, YdLongQty to YesterdayLongQty and YdShortQty to
            // YesterdayShortQty, each with a string form.
            row.Update(new Position { Key = "K", Symbol = "TC.F.CFFEX.IF.202612", YQty = 5, YdLongQty = 7, YdShortQty = 2, Quantity = 3 });

            Assert.Equal(5, row.YesterdayQty);
            Assert.Equal(7, row.YesterdayLongQty);
            Assert.Equal(2, row.YesterdayShortQty);
            Assert.Equal("5", row.YesterdayQtyString);
            Assert.Equal("7", row.YesterdayLongQtyString);
            Assert.Equal("2", row.YesterdayShortQtyString);
            Assert.Equal(3, row.Quantity);
        }

        [Fact]
        public void The_close_percent_presets_start_at_25_and_describe_the_choice_without_a_position()
        {
            var choices = new ClosePercentPositionsViewModel(new Texts());

            Assert.Equal(new[] { 25, 33, 50, 75, 100 }, choices.ItemsSource.Select(p => p.Percent));
            Assert.Equal(25, choices.Percent);
            Assert.Equal("Close (25%)", choices.ActionDescription);
            // With no position the choice is disabled.
            Assert.False(choices.IsEnabled);

            // Checking the fourth preset, 75, updates both Percent and the description.
            choices.ItemsSource[3].IsChecked = true;
            Assert.Equal(75, choices.Percent);
            Assert.Equal("Close (75%)", choices.ActionDescription);
        }
    }
}
