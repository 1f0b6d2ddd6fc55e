/*
 * Alert and layout types come from the assembly under the extern alias sheets044, while QuoteData2
 * comes from the plainly referenced OptionSheets namespace. Each test builds one object, drives
 * it, and checks its fields or the sequence of property names it raised.
 */
extern alias sheets044;
using System.Collections.Generic;
using System.ComponentModel;
using OptionSheets;
using Xunit;
using AlertData = sheets044::OptionSheets.AlertData;
using LayoutSettingData = sheets044::OptionQuoteSheets.LayoutSettingData;

namespace Client.Tests.OptionSheets
{
    /// <summary>
    /// The option sheets' row data and settings that load without WPF: the alert rows, the
    /// five-level box's quote, and the widget's saved layout. The sheets themselves (MainControl
    /// and the panels) are WPF controls and are followed through the code.
    /// </summary>
    public class OptionSheetsTests
    {
        /// <summary>
        /// Collects the property names a data object raises, in order and with repeats, so a test
        /// can compare the exact sequence.
        /// </summary>
        private static List<string> Changes(INotifyPropertyChanged data)
        {
            List<string> names = new List<string>();
            data.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            return names;
        }

        [Fact]
        public void AlertRowStartsAtTheDefaultThresholdsAndNamesItsContract()
        {
            AlertData call = new AlertData("202306", "C");

            Assert.Equal(0.02m, call.IVUp);
            Assert.Equal(-0.02m, call.IVDown);
            Assert.Equal(100, call.Volume);
            Assert.False(call.IsChecked);
            // Worked example: month "202306" with "C" gives "2023 06 CALL"; "P" gives PUT, and an
            // unknown letter leaves only the trailing space after the month.
            Assert.Equal("2023 06 CALL", call.Contract);
            Assert.Equal("2023 06 PUT", new AlertData("202306", "P").Contract);
            Assert.Equal("2023 06 ", new AlertData("202306", "X").Contract);
        }

        [Fact]
        public void QuoteNotifiesOnlyWhenAValueChanges()
        {
            QuoteData2 quote = new QuoteData2();
            List<string> names = Changes(quote);

            quote.TradingPrice = "101.5";
            // Assigning the same string again raises nothing.
            quote.TradingPrice = "101.5";
            quote.LeavesQtyBuy = 3;
            quote.LeavesQtyBuy = 3;
            quote.TradingPrice = "102";

            // Three notices from five assignments: both repeated values were silent.
            Assert.Equal(new[] { "TradingPrice", "LeavesQtyBuy", "TradingPrice" }, names);
        }

        [Fact]
        public void WidgetLayoutComesBackAsSaved()
        {
            LayoutSettingData saved = new LayoutSettingData
            {
                Tag = "TXO",
                ExchangeInfoCode = "TAIFEX",
                ClassTypeInfoCode = "TXO",
                SymbolType = "Options",
                AlertKey = "alert-1"
            };

            // The string from Serializable is passed to a fresh object's Deserializable, whose
            // typed result is what the asserts read.
            LayoutSettingData read = new LayoutSettingData().Deserializable<LayoutSettingData>(saved.Serializable());

            Assert.Equal("TXO", read.Tag);
            Assert.Equal("TAIFEX", read.ExchangeInfoCode);
            Assert.Equal("TXO", read.ClassTypeInfoCode);
            Assert.Equal("Options", read.SymbolType);
            Assert.Equal("alert-1", read.AlertKey);
        }
    }
}
