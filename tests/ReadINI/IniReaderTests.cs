/*
 * Checks the launcher's INI and text readers against files written into a FrameworkTestFolder:
 * broker lists filtered by allowed session types, prefix-keyed symbol tables, trade-name lookups
 * and per-broker error codes. Each reader builds its path from a Prop folder, so every test writes
 * its files there before constructing the reader. The broker and error-code tables are static
 * dictionaries that the constructors fill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Client.Tests.I4Framework;
using I4Framework;
using ReadINI;
using Xunit;

namespace Client.Tests.ReadINI
{
    /// <summary>
    /// The launcher's INI readers on files made in a fresh install folder. They find their files
    /// through Prop's folders, which are static, so these run in the I4Framework collection.
    /// </summary>
    [Collection("I4Framework")]
    public class IniReaderTests
    {
        /// <summary>Writes lines at the path the reader builds (its '\' parts are literal on Linux).</summary>
        private static void Write(string path, params string[] lines)
        {
            // The folder comes first, since File.WriteAllLines does not create missing folders.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        [Fact]
        public void BrokerListsReadBrokersAndSessionsAndKeepOnlyAllowedSessionTypes()
        {
            using (new FrameworkTestFolder())
            {
                // Only brokers of type FUT or OPT may enter BrokerList.
                Write(Prop.AppRootPath + "SessionType.ini", "FUT|OPT");
                // BL_A lists keys with empty parts, BL_B has the disallowed type STK, and BL_C has
                // no keys at all.
                string[] brokers =
                {
                    "[BL_A]", "BrokerName=Alpha", "SessionKey=K1||K2|", "SessionName=Day|Night", "SessionType=FUT",
                    "[BL_B]", "BrokerName=Beta", "SessionType=STK",
                    "[BL_C]",
                };
                Write(Prop.AppRootPath + "BrokerList.ini", brokers);
                Write(Prop.AppRootPath + "BrokerList2.ini", brokers);

                new BrokerList();
                Assert.Equal("Alpha", BrokerList.dict_BrokerList["BL_A"]);
                // The empty parts of K1||K2| are dropped.
                Assert.Equal(new List<string> { "K1", "K2" }, BrokerList.dict_BrokerSessionKey["BL_A"]);
                Assert.Equal(new List<string> { "Day", "Night" }, BrokerList.dict_BrokerSessionName["BL_A"]);
                Assert.False(BrokerList.dict_BrokerList.ContainsKey("BL_B"));
                // A section with no BrokerName still gets an entry, with an empty name.
                Assert.Equal("", BrokerList.dict_BrokerList["BL_C"]);

                // The second list keeps every broker with its session type.
                new BrokerList2();
                // BrokerList2 takes BL_B in despite STK and records its type.
                Assert.Equal("Beta", BrokerList2.dict_BrokerList["BL_B"]);
                Assert.Equal("STK", BrokerList2.dict_BrokerSessionType["BL_B"]);
                Assert.Equal(new List<string> { "K1", "K2" }, BrokerList2.dict_BrokerSessionKey["BL_A"]);
            }
        }

        /// <summary>
        /// The filter must hold with the section's keys in either order; here SessionType comes
        /// before BrokerName.
        /// </summary>
        [Fact]
        public void ABrokerOfATypeNotAllowedStaysOutWhenItsTypeComesBeforeItsName()
        {
            using (new FrameworkTestFolder())
            {
                Write(Prop.AppRootPath + "SessionType.ini", "FUT|OPT");
                Write(Prop.AppRootPath + "BrokerList.ini", "[BL_E]", "SessionType=STK", "BrokerName=Epsilon");

                new BrokerList();
                Assert.False(BrokerList.dict_BrokerList.ContainsKey("BL_E"));
            }
        }

        [Fact]
        public void SymbolTablesAnswerFromTheLongestListedPrefix()
        {
            using (new FrameworkTestFolder())
            {
                // Tick sizes from the launcher's copy, the rest from the common Config copies.
                Write(Prop.AppManagerPath + @"TCoreRelease\ComShared\TickSizeMapping.ini", "# tick", "TC.F.TWF.*=0.5", "TC.F.TWF.TXF=1");
                Write(Prop.CommonComPath + @"Config\ContractMultiplierMapping.ini", "TC.F.TWF.TXF=200");
                Write(Prop.CommonComPath + @"Config\GlobalFrac.ini", "1|TC.F.CBOT.ZB|32|2");
                Write(Prop.CommonComPath + @"Config\TradableTime.txt", "TC.F.TWF=0845;1345");
                Write(Prop.CommonComPath + @"Config\GlobalSetting.ini", "[GlobalOrder]", "TC.F.*=1", "[GlobalFuture]", "TC.F.TWF=2");

                // TC.F.TWF.TXF is longer than TC.F.TWF.*, so TXF gets 1 while MXF falls back to
                // 0.5; the lower-case symbol still matches, and ES, with no entry, gives an empty
                // string.
                TickSizeMapping tick = new TickSizeMapping();
                Assert.Equal("1", tick.GetKeyValue("tc.f.twf.txf.202406"));
                Assert.Equal("0.5", tick.GetKeyValue("TC.F.TWF.MXF.202406"));
                Assert.Equal("", tick.GetKeyValue("TC.F.CME.ES.202406"));

                ContractMultiplierMapping multiplier = new ContractMultiplierMapping();
                Assert.Equal("200", multiplier.GetKeyValue("TC.F.TWF.TXF.202406"));
                // With no wildcard entry, MXF finds nothing.
                Assert.Equal("", multiplier.GetKeyValue("TC.F.TWF.MXF.202406"));

                GlobalFrac frac = new GlobalFrac();
                Assert.Equal("32,2", frac.GetKeyValue("TC.F.CBOT.ZB.202406"));
                Assert.Equal("", frac.GetKeyValue("TC.F.CBOT.ZN.202406"));

                TradableTime time = new TradableTime();
                // The value 0845;1345 is split on the semicolon; a symbol with no entry gives a
                // list holding one empty string.
                Assert.Equal(new List<string> { "0845", "1345" }, time.GetKeyValue("TC.F.TWF.TXF.202406"));
                Assert.Equal(new List<string> { "" }, time.GetKeyValue("TC.F.CME.ES.202406"));

                GlobalSetting setting = new GlobalSetting();
                // Lookups stay inside the named section: TC.F.* answers under GlobalOrder,
                // TC.F.TWF under GlobalFuture.
                Assert.Equal("1", setting.GetKeyValue("GlobalOrder", "TC.F.TWF.TXF"));
                Assert.Equal("2", setting.GetKeyValue("GlobalFuture", "TC.F.TWF.TXF"));
                Assert.Equal("", setting.GetKeyValue("GlobalFuture", "TC.F.CME.ES"));
            }
        }

        [Fact]
        public void TradeNamesConvertBothWays()
        {
            using (new FrameworkTestFolder())
            {
                Write(Prop.CommonComPath + @"Config\TradeName_Pats.txt", "# name|exchange|contract", "TXF|TC.F.TWF|TXF");

                TradeNameConverter converter = new TradeNameConverter();
                // The line TXF|TC.F.TWF|TXF maps the name to exchange and contract joined by a
                // dot, and back.
                Assert.Equal("TC.F.TWF.TXF", converter.ConvertToTradeName("TXF"));
                Assert.Equal("TXF", converter.ConvertToSymbol("TC.F.TWF.TXF"));
                // Unknown names and symbols give an empty string in either direction.
                Assert.Equal("", converter.ConvertToTradeName("MXF"));
                Assert.Equal("", converter.ConvertToSymbol("TC.F.TWF.MXF"));
            }
        }

        [Fact]
        public void ErrorCodesAreLoadedPerBrokerFromTheCultureStrings()
        {
            using (new FrameworkTestFolder())
            {
                // Error-code files sit in the Strings folder of the current culture under the
                // common path.
                string strings = Prop.CommonComPath + Prop.AppCulture + @"\Strings\";
                Directory.CreateDirectory(strings);
                // The broker key is the part of the file name after ErrCode_; Other.ini lacks that
                // prefix and is not loaded.
                Write(Path.Combine(strings, "ErrCode_EC1.ini"), "[ErrCode]", "# comment", "12 = Insufficient margin");
                Write(Path.Combine(strings, "Other.ini"), "12 = not an error code");

                new ErrCode();
                // Each file loads on a thread of its own.
                DateTime until = DateTime.Now.AddSeconds(10);
                // Polls every 20 ms for up to 10 seconds until the code appears; the asserts run
                // after that whether or not it did.
                while (!(ErrCode.dict_broker_errCode.ContainsKey("EC1") && ErrCode.dict_broker_errCode["EC1"].ContainsKey("12")) && DateTime.Now < until)
                    Thread.Sleep(20);

                // Spaces around the equals sign are trimmed from key and value.
                Assert.Equal("Insufficient margin", ErrCode.dict_broker_errCode["EC1"]["12"]);
                Assert.False(ErrCode.dict_broker_errCode["EC1"].ContainsKey("13"));
                Assert.False(ErrCode.dict_broker_errCode.ContainsKey("Other"));
            }
        }

        [Fact]
        public void MissingFilesLeaveTheTablesEmpty()
        {
            using (new FrameworkTestFolder())
            {
                // The broker table is static and may hold entries from earlier tests, so the count
                // is compared before and after rather than with zero.
                int brokers = BrokerList.dict_BrokerList.Count;
                new BrokerList();
                Assert.Equal(brokers, BrokerList.dict_BrokerList.Count);

                // Each table reader answers an empty string, or for TradableTime a list with one
                // empty string, when its file is absent.
                Assert.Equal("", new TickSizeMapping().GetKeyValue("TC.F.TWF.TXF"));
                Assert.Equal("", new ContractMultiplierMapping().GetKeyValue("TC.F.TWF.TXF"));
                Assert.Equal("", new GlobalFrac().GetKeyValue("TC.F.TWF.TXF"));
                Assert.Equal("", new GlobalSetting().GetKeyValue("GlobalOrder", "TC.F.TWF.TXF"));
                Assert.Equal(new List<string> { "" }, new TradableTime().GetKeyValue("TC.F.TWF.TXF"));
                Assert.Equal("", new TradeNameConverter().ConvertToTradeName("TXF"));

                // Without the culture's Strings folder the error-code reader fails at once.
                Assert.Throws<DirectoryNotFoundException>(() => new ErrCode());
            }
        }
    }
}
