/*
 * Tests RequestData's results. Each starts as "--", and its paired strShow property shows the
 * resource caption, two spaces and the value. Setting a result raises PropertyChanged for that
 * shown property only, and only when the value changes.
 */
using System.Collections.Generic;
using GreeksCalculators;
using I4Framework;
using Xunit;

namespace Client.Tests.GreeksCalculators
{
    /// <summary>
    /// The calculator's bound results (Form1.cs). checkDataCorrect and the request it guards sit in
    /// UserControl1, a WPF control, and are followed through the code, not run here.
    /// </summary>
    public class RequestDataTests
    {
        [Theory]
        [InlineData("strDelta", "strShowDelta", "GreeksCalculator.Title.k06", "Delta:")]
        [InlineData("strGamma", "strShowGamma", "GreeksCalculator.Title.k07", "Gamma:")]
        [InlineData("strTheta", "strShowTheta", "GreeksCalculator.Title.k08", "Theta:")]
        [InlineData("strVega", "strShowVega", "GreeksCalculator.Title.k09", "Vega:")]
        [InlineData("strRho", "strShowRho", "GreeksCalculator.Title.k10", "Rho:")]
        [InlineData("strTheory", "strShowTheory", "GreeksCalculator.Title.k11", "理論價格:")]
        public void Result_StartsAsPlaceholder_AndASetValueRaisesItsCaptionedProperty(string result, string shown, string captionKey, string caption)
        {
            var data = new RequestData();
            var raised = new List<string>();
            data.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            // The expected caption comes from the same GetResource call with its fallback text, so
            // the test holds whichever text the resources give.
            string captionText = Func.GetResource(captionKey, caption).ToString();

            Assert.Equal("--", typeof(RequestData).GetProperty(result).GetValue(data));
            Assert.Equal(captionText + "  --", typeof(RequestData).GetProperty(shown).GetValue(data));

            typeof(RequestData).GetProperty(result).SetValue(data, "0.5234");
            // Only the shown property's name is raised, not the result property's own.
            Assert.Equal(new[] { shown }, raised);
            Assert.Equal(captionText + "  0.5234", typeof(RequestData).GetProperty(shown).GetValue(data));

            // the same value again raises nothing
            typeof(RequestData).GetProperty(result).SetValue(data, "0.5234");
            Assert.Single(raised);
        }
    }
}
