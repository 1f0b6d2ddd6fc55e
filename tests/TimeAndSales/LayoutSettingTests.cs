using TimeAndSales.DataStruct;
using Xunit;

namespace Client.Tests.TimeAndSales
{
    // The tape's view and view model are WPF (the view model's constructor synchronises its
    // collection with the grid), so its loading, colour, price-group and filter rules are followed
    // through the code; its page setting, which the view saves and reads back, runs here.
    public class LayoutSettingTests
    {
        [Fact]
        public void ThePageSettingIsReadBackAsSaved()
        {
            // As GetSettingString writes it: the symbol, the tab title, sync as "1"/"0".
            string saved = new LayoutSetting { Data = "TC.F.SIMX.NQ.202412", Tag = "NQ Dec", SyncSymbol = "1" }.Serializable();

            // As ApplySettingString reads it.
            LayoutSetting read = new LayoutSetting().Deserializable<LayoutSetting>(saved);

            Assert.Equal("TC.F.SIMX.NQ.202412", read.Data);
            Assert.Equal("NQ Dec", read.Tag);
            Assert.Equal("1", read.SyncSymbol);
        }
    }
}
