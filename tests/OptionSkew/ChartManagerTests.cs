using Client.Tests.PositionAnalyzer;
using OptionSkew;
using Puzzle.Predefine.Domains;
using Xunit;

namespace Client.Tests.OptionSkew
{
    // A rebuild of the skew lines stops the managers of the old lines (ChartSelectorView); each
    // took its Greeks from the one shared quote service.
    public class ChartManagerTests
    {
        [Fact]
        public void AStoppedManagerLeavesTheSharedQuoteServiceAndTheOthersStay()
        {
            var quoteService = new Fakes.QuoteService();
            OptionSkewModule.m_objQuoteService = quoteService;
            try
            {
                var classInfo = new ClassTypeInfo();
                classInfo.MonthList.Add("202406");
                var oldLine = new ChartManager(null, null, null, classInfo, "202406");
                var newLine = new ChartManager(null, null, null, classInfo, "202406");
                Assert.Equal(2, quoteService.OnGreeksData.GetInvocationList().Length);

                oldLine.Stop();
                Assert.Same(newLine, Assert.Single(quoteService.OnGreeksData.GetInvocationList()).Target);
                newLine.Stop();
                Assert.Null(quoteService.OnGreeksData);
            }
            finally
            {
                OptionSkewModule.m_objQuoteService = null;
            }
        }
    }
}
