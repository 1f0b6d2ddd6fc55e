/*
 * Checks that the order manager's row classes raise PropertyChanged once per real change and not
 * for an equal value. It also checks that CommonGenerayQueryData keeps its broker account and its
 * fifty constructor columns, in order, as Col0 to Col49.
 */
using System.Collections.Generic;
using System.Linq;
using Order;
using Xunit;

namespace Client.Tests.Order
{
    /// <summary>
    /// The order manager's row data (031), which the grids and the order edit window bind to.
    /// Its screens are WPF and are followed through the code; these classes load without it.
    /// </summary>
    public class OrderDataTests
    {
        /// <summary>
        /// Records raised property names in order; each test compares the list to the exact
        /// expected sequence.
        /// </summary>
        private static List<string> Changes(System.ComponentModel.INotifyPropertyChanged data)
        {
            var names = new List<string>();
            data.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            return names;
        }

        [Fact]
        public void EditOrderDataNotifiesOnceOnAChangeAndNotForAnEqualValue()
        {
            // Initial values come from the initializer before the subscription, so they are not
            // counted.
            var data = new EditOrderData { Price = "100.5", Qty = 10, StopPrice = "99" };
            var changes = Changes(data);

            data.Price = "101";
            data.Qty = 6;
            data.Price = "101";
            data.Qty = 6;
            // StopPrice is given the value it already holds.
            data.StopPrice = "99";

            Assert.Equal(new[] { "Price", "Qty" }, changes);
            Assert.Equal("101", data.Price);
            Assert.Equal(6, data.Qty);
        }

        [Fact]
        public void PositionLimitAmtDataNotifiesOnceOnAChangeAndNotForAnEqualValue()
        {
            // Seven columns passed in order become Col0 to Col6.
            var data = new PositionLimitAmtData("TXF", "10", "20", "0", "", "", "");
            var changes = Changes(data);

            data.Col1 = "12";
            data.Col1 = "12";
            // Col2 already holds "20", so no notice is raised.
            data.Col2 = "20";
            data.Col6 = "x";

            Assert.Equal(new[] { "Col1", "Col6" }, changes);
            Assert.Equal(new[] { "TXF", "12", "20", "0", "", "", "x" }, new[] { data.Col0, data.Col1, data.Col2, data.Col3, data.Col4, data.Col5, data.Col6 });
        }

        [Fact]
        public void CommonGenerayQueryDataMapsTheBrokerAccountAndItsColumns()
        {
            string[] cols = Enumerable.Range(0, 50).Select(i => "c" + i).ToArray();
            var row = new CommonGenerayQueryData("FUT1-0001266",
                cols[0], cols[1], cols[2], cols[3], cols[4], cols[5], cols[6], cols[7], cols[8], cols[9],
                cols[10], cols[11], cols[12], cols[13], cols[14], cols[15], cols[16], cols[17], cols[18], cols[19],
                cols[20], cols[21], cols[22], cols[23], cols[24], cols[25], cols[26], cols[27], cols[28], cols[29],
                cols[30], cols[31], cols[32], cols[33], cols[34], cols[35], cols[36], cols[37], cols[38], cols[39],
                cols[40], cols[41], cols[42], cols[43], cols[44], cols[45], cols[46], cols[47], cols[48], cols[49]);

            // The grids filter the rows by their broker account ("BrokerID-Account").
            Assert.Equal("FUT1-0001266", row.BrokerAcc);
            // Reflection reads Col0 through Col49 by name and expects each to equal the argument
            // in the same position.
            Assert.Equal(cols, Enumerable.Range(0, 50).Select(i => (string)typeof(CommonGenerayQueryData).GetProperty("Col" + i).GetValue(row)).ToArray());

            var changes = Changes(row);
            // Col49 is set to the value it already holds, so only BrokerAcc notifies.
            row.Col49 = "c49";
            row.BrokerAcc = "FUT1-0001267";
            Assert.Equal(new[] { "BrokerAcc" }, changes);
        }
    }
}
