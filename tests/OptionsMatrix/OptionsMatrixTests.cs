/*
 * Builds the options matrix view model over the Fakes services and checks that the third column of
 * every call and put panel switches together. A plain choice such as Vega reaches all panels.
 * Choosing CIV on a call sets every call column to CIV and every put column to PIV, and choosing
 * PIV on a put afterwards leaves the calls at CIV.
 */
using System.Linq;
using System.Threading;
using Client.Tests.PositionAnalyzer;
using OptionsMatrix;
using OptionsMatrix.DataStruct;
using OptionsMatrix.ViewModels;
using Puzzle.Predefine.Interfaces.Culture;
using Xunit;

namespace Client.Tests.OptionsMatrix
{
    // The matrix's columns run here. Its cells do not load under Mono (Cell takes its brushes
    // from the WPF view), so the rows, and with them the simulated position an edited Model cell
    // sends, are followed through the code.
    public class OptionsMatrixTests
    {
        /// <summary>
        /// Returns the keys joined with dots, so a header's text can be checked as its full enum
        /// key.
        /// </summary>
        private sealed class Texts : ILanguageSupport
        {
            public string GetString(params string[] keys) => string.Join(".", keys);
        }

        private static OptionsMatrixViewModel Matrix()
        {
            OptionsMatrixModule.LanguageSupport = new Texts();
            // A plain SynchronizationContext is installed before the view model is built, so the
            // test thread has a current context.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            return new OptionsMatrixViewModel(new Fakes.OrderService(), new Fakes.QuoteService(), new Fakes.SymbolInfoService());
        }

        [Fact]
        public void TheSwitchableColumnsOfEveryPanelFollowOneChoiceWithCallsOnCivAndPutsOnPiv()
        {
            OptionsMatrixViewModel matrix = Matrix();
            DefaultColumn[] calls = matrix.CallItemsSource.Select(g => (DefaultColumn)g.Columns[2]).ToArray();
            DefaultColumn[] puts = matrix.PutItemsSource.Select(g => (DefaultColumn)g.Columns[2]).ToArray();
            Assert.Equal(6, matrix.list_defaultCol.Count);

            puts[1].ColumnValueSourceType = ColumnValueSourceTypeEnum.Vega;
            Assert.All(calls.Concat(puts), c => Assert.Equal(ColumnValueSourceTypeEnum.Vega, c.ColumnValueSourceType));

            calls[0].ColumnValueSourceType = ColumnValueSourceTypeEnum.CIV;
            Assert.All(calls, c => Assert.Equal(ColumnValueSourceTypeEnum.CIV, c.ColumnValueSourceType));
            Assert.All(puts, c => Assert.Equal(ColumnValueSourceTypeEnum.PIV, c.ColumnValueSourceType));
            // The header is the enum's full name passed through Texts, so a PIV column reads as
            // the dotted key.
            Assert.Equal("OptionsMatrix.DataStruct.ColumnValueSourceTypeEnum.PIV", puts[2].Header);

            puts[0].ColumnValueSourceType = ColumnValueSourceTypeEnum.PIV;
            Assert.All(calls, c => Assert.Equal(ColumnValueSourceTypeEnum.CIV, c.ColumnValueSourceType));
        }
    }
}
