/*
 * Tests the framework's persistent key-value store through the Func getters and setters. Values
 * written by the four setters read back, and the path checks show where they land under the test
 * root: global data at the root, per-app data under Users/TestApp, and common properties under
 * Users. Unset keys give the caller's default. A second test rewrites the global file outside the
 * store and expects the new value, then text that is not XML and expects the default. A third
 * places a shipped default file at the root and checks how common properties fall back to it.
 */
using System.IO;
using System.Xml;
using I4Framework;
using I4Framework.Serializable;
using Xunit;

namespace Client.Tests.I4Framework
{
    [Collection("I4Framework")]
    public class SettingsStoreTests
    {
        /// <summary>
        /// Parses a settings file straight from disk into a new Property map, so the assertions see
        /// only what was written to the file.
        /// </summary>
        private static Property<string, string> ReadFile(string path)
        {
            Property<string, string> map = new Property<string, string>();
            using (XmlTextReader reader = new XmlTextReader(path)) map.ReadXml(reader);
            return map;
        }

        [Fact]
        public void ValuesAreKeptInFilesAndReadBackWithDefaultsForAbsentKeys()
        {
            using (FrameworkTestFolder folder = new FrameworkTestFolder())
            {
                Func.SetAppGlobalPermanentData("TCSystemName", "SIM1");
                Func.SetAppPermanentData("LockMinute", "10");
                Func.SetAppCommonProperty("ColumnFontSize", "16", false, null);
                Func.SetAppProperty("DefaultClassID", "TXF");

                Assert.Equal("SIM1", Func.GetAppGlobalPermanentData("TCSystemName", "", false));
                Assert.Equal("10", Func.GetAppPermanentData("LockMinute", ""));
                Assert.Equal("16", Func.GetAppCommonProperty("ColumnFontSize", "14"));
                Assert.Equal("TXF", Func.GetAppProperty("DefaultClassID", ""));

                // What a restart reads: the files themselves.
                Assert.Equal("SIM1", ReadFile(Path.Combine(folder.Root, "I4Framework.PermanentData.xml"))["TCSystemName"]);
                Assert.Equal("10", ReadFile(Path.Combine(folder.Root, "Users", "TestApp", "I4Framework.PermanentData.xml"))["LockMinute"]);
                Assert.Equal("16", ReadFile(Path.Combine(folder.Root, "Users", "I4Framework.CommonProperty.xml"))["ColumnFontSize"]);

                Assert.Equal("0", Func.GetAppGlobalPermanentData("OrderBoxType", "0"));
                // Called without a default, an absent key reads back as an empty string.
                Assert.Equal("", Func.GetAppGlobalPermanentData("REGIONS"));
                Assert.Equal("14", Func.GetAppCommonProperty("RowHeight", "14"));
                Assert.Equal("-1", Func.GetAppPermanentData("WindowPositionY", "-1"));
            }
        }

        [Fact]
        public void AFileChangedByAnotherProgramIsReadAgainAndAnUnreadableFileGivesDefaults()
        {
            using (FrameworkTestFolder folder = new FrameworkTestFolder())
            {
                string file = Path.Combine(folder.Root, "I4Framework.PermanentData.xml");
                Func.SetAppGlobalPermanentData("UpdateReview", "0");

                File.WriteAllText(file, "<root><property key=\"UpdateReview\" value=\"1\" /></root>");
                // The write time is moved five seconds ahead, so the rewritten file carries a
                // later time than the store's own write just before it.
                File.SetLastWriteTimeUtc(file, File.GetLastWriteTimeUtc(file).AddSeconds(5));
                Assert.Equal("1", Func.GetAppGlobalPermanentData("UpdateReview", "0"));

                // An encrypted copy is not plain XML: nothing is decoded, the defaults stand.
                File.WriteAllText(file, "q8Zp1xkY3b0=");
                // Another ten seconds ahead, again later than the previous write time.
                File.SetLastWriteTimeUtc(file, File.GetLastWriteTimeUtc(file).AddSeconds(10));
                Assert.Equal("0", Func.GetAppGlobalPermanentData("UpdateReview", "0"));
            }
        }

        [Fact]
        public void ACommonPropertyFallsBackToItsShippedDefault()
        {
            using (FrameworkTestFolder folder = new FrameworkTestFolder())
            {
                // A value set later with SetAppCommonProperty shadows this file's entry, yet
                // GetAppCommonDefaultProperty still reads the file.
                File.WriteAllText(Path.Combine(folder.Root, "I4Framework.CommonProperty_default.xml"),
                    "<root><property key=\"PositionMonitor_ColumnVisible\" value=\"1,1,0\" /></root>");

                Assert.Equal("1,1,0", Func.GetAppCommonProperty("PositionMonitor_ColumnVisible", ""));
                Func.SetAppCommonProperty("PositionMonitor_ColumnVisible", "0,0,0");
                Assert.Equal("0,0,0", Func.GetAppCommonProperty("PositionMonitor_ColumnVisible", ""));
                Assert.Equal("1,1,0", Func.GetAppCommonDefaultProperty("PositionMonitor_ColumnVisible", ""));
                // A key that is missing from the default file as well gives the caller's default.
                Assert.Equal("", Func.GetAppCommonDefaultProperty("Absent", ""));
            }
        }
    }
}
