/*
 * Checks the text RTDService builds for pasting RTD formulas into a spreadsheet: a system line
 * naming SystemName, a tab-separated header of field names, and a row of formulas for the symbol.
 * The service is subclassed so SetClipboard keeps the text, and Copy splits it into lines. Stubs
 * supply the field names, by joining their keys, and the system name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Services;
using Xunit;

namespace Client.Tests.Rtd
{
    public class RTDServiceTests
    {
        [Fact]
        public void ASymbolWithoutAFieldListGetsEveryDefaultFieldUnderTheSystemLine()
        {
            // No field list is given, so the default set of fields is used.
            var lines = Copy(s => s.SetRTDToClipboard(new FutureSymbolInfo { Symbol = "TC.F.CME.ES.202512" }));

            Assert.Equal("=RTD(\"IRTDQ\",,\"System\",\"TCSYS\")", lines[0]);
            var names = lines[1].Split('\t');
            var cells = lines[2].Split('\t');
            // The default set has 50 fields, Instrument first and ATV last, and each field gets
            // one formula cell.
            Assert.Equal(50, names.Length);
            Assert.Equal(new[] { "RTDService.Instrument", "RTDService.ATV" }, new[] { names[0], names[49] });
            Assert.Equal(50, cells.Length);
            Assert.Equal("=RTD(\"IRTDQ\",,\"TC.F.CME.ES.202512\",\"Instrument\")", cells[0]);
            Assert.Equal("=RTD(\"IRTDQ\",,\"TC.F.CME.ES.202512\",\"ATV\")", cells[49]);
        }

        [Fact]
        public void AnOptionWithAFieldListIsMirroredAroundItsStrikeWithTheCallLeftAndThePutRight()
        {
            var option = new OptionSymbolInfo { Symbol = "TC.O.CME.ES.202512.C.5000", Strike = "5000", CallPutType = CallPutTypeEnum.Call };
            var lines = Copy(s => s.SetRTDToClipboard(option, new List<string> { "Bid", "Ask" }));

            // The header mirrors the two listed fields around the strike: Bid, Ask, StrikePrice,
            // Ask, Bid.
            Assert.Equal("RTDService.Bid\tRTDService.Ask\tRTDService.StrikePrice\tRTDService.Ask\tRTDService.Bid", lines[1]);
            var cells = lines[2].Split('\t');
            // The formula row still holds 50 cells per side: the call's fields 0 to 49 in order,
            // the strike's text at 50, then the put's fields from ATV back to Instrument at 51 to
            // 100.
            Assert.Equal(101, cells.Length);
            Assert.Equal("=RTD(\"IRTDQ\",,\"TC.O.CME.ES.202512.C.5000\",\"Instrument\")", cells[0]);
            Assert.Equal("5000", cells[50]);
            // The put leg's symbol is the call's with C changed to P.
            Assert.Equal("=RTD(\"IRTDQ\",,\"TC.O.CME.ES.202512.P.5000\",\"ATV\")", cells[51]);
            Assert.Equal("=RTD(\"IRTDQ\",,\"TC.O.CME.ES.202512.P.5000\",\"Instrument\")", cells[100]);
        }

        [Fact]
        public void PositionRowsAreCopiedUnderThePositionColumnsHeader()
        {
            var future = new FutureSymbolInfo { Symbol = "TC.F.CME.ES.202512" };
            // The same checks run for the single-symbol and the array overloads, each given 2 as
            // the last argument.
            foreach (var lines in new[] { Copy(s => s.SetRTDToClipboard(future, 2)), Copy(s => s.SetRTDToClipboard(new SymbolInfoBase[] { future }, 2)) })
            {
                var names = lines[1].Split('\t');
                Assert.Equal("RTDService.Account", names[0]);
                // Every header name has exactly one cell below it.
                Assert.Equal(lines[2].Split('\t').Length, names.Length);
            }
        }

        /// <summary>
        /// Runs one copy on a fresh service and splits the captured text on Environment.NewLine,
        /// keeping empty lines so the indexes follow the text.
        /// </summary>
        private static string[] Copy(Action<global::RTDService.RTDService> copy)
        {
            var service = new CopyingRTDService();
            copy(service);
            return service.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        /// <summary>Takes the copied text instead of WPF's clipboard, which Mono lacks.</summary>
        private sealed class CopyingRTDService : global::RTDService.RTDService
        {
            public CopyingRTDService() : base(new KeyNames(), new Settings(), null) { }

            public string Text { get; private set; }

            /// <summary>
            /// Keeps the text that would have gone to the clipboard, for Copy to read.
            /// </summary>
            protected override void SetClipboard(string text) => Text = text;
        }

        private sealed class KeyNames : ILanguageSupport
        {
            /// <summary>
            /// Joining the keys makes each header show its raw key, such as RTDService.Bid.
            /// </summary>
            public string GetString(params string[] keys) => string.Concat(keys);
        }

        private sealed class Settings : IGobalSetting
        {
            /// <summary>
            /// The one setting these tests need; it fills the system line.
            /// </summary>
            public string SystemName => "TCSYS";
            /// <summary>
            /// Subscribers are ignored and nothing raises the event.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            /// <summary>
            /// Every other member throws NotSupportedException, so any read of them while the text
            /// is built surfaces as an exception.
            /// </summary>
            public Dictionary<string, List<string>> GetHistoryOpenCloseTimeData() => throw new NotSupportedException();
            public MarginIsIntegerTypeEnum MarginIsIntegerType => throw new NotSupportedException();
            public MenuGroupItems OrderBoxType => throw new NotSupportedException();
            public int TimeToUnSub => throw new NotSupportedException();
            public bool IsUAT => throw new NotSupportedException();
            public int AvgPriceShowDigitLength => throw new NotSupportedException();
            public string GetResource(string key, string defaultString) => throw new NotSupportedException();
            public List<int> TechnologyChartAutoRefreshSeconds => throw new NotSupportedException();
            public int TechnologyChartSmoothPointCount => throw new NotSupportedException();
            public void ClearMarginIsIntegerType() => throw new NotSupportedException();
            public void ClearAvgPriceShowDigitLength() => throw new NotSupportedException();
            public string MarginLevelCal => throw new NotSupportedException();
        }
    }
}
