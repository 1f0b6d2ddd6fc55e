/*
 * Exercises three infrastructure services inside a test folder. The log factory returns the same
 * object for repeated requests of a type and writes level, caller and message lines to per-type
 * files. The global setting object reads stored launcher values or falls back to defaults;
 * AvgPriceShowDigitLength keeps its first value until ClearAvgPriceShowDigitLength, which raises
 * PropertyChanged. Language support finds a key given whole or in dot-joined parts in the
 * culture's Strings.xaml, and returns the key itself when it is absent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using I4Framework;
using Puzzle.Infrastructure;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Client.Tests.I4Framework;
using Xunit;

namespace Client.Tests.Infrastructure
{
    [Collection("I4Framework")]
    public class ServicesTests
    {
        [Fact]
        public void TheLogFactoryHandsOutTheLogOfItsType()
        {
            using (FrameworkTestFolder folder = new FrameworkTestFolder())
            {
                var factory = new CommonLogsFactory();
                var orderLog = factory.GetInstance(CommonLogsTypeEnum.Order);

                Assert.Same(orderLog, factory.GetInstance(CommonLogsTypeEnum.Order));
                // GetInstance with no argument gives the same object as the System log.
                Assert.Same(factory.GetInstance(CommonLogsTypeEnum.System), factory.GetInstance());
                Assert.NotSame(orderLog, factory.GetInstance(CommonLogsTypeEnum.Quote));
                // Each type's default file is Logs/Puzzle_<type>.log under the test folder's root.
                Assert.Equal(Path.Combine(folder.Root, "Logs", "Puzzle_Order.log"), orderLog.SystemLogFilePath);

                orderLog.SystemLogFilePath = Path.Combine(folder.Root, "order.log");
                orderLog.Warn("rejected");
                orderLog.Info("A01", "filled");

                // The line carries the level, the calling class and method, then "- " and the
                // message, as the asserts below require.
                string line = File.ReadAllText(orderLog.SystemLogFilePath);
                Assert.Contains("WARN", line);
                Assert.Contains("ServicesTests", line);
                Assert.Contains("TheLogFactoryHandsOutTheLogOfItsType", line);
                Assert.EndsWith("- rejected", line.TrimEnd());
                // The overload that takes an account writes "[account] message" to the separate
                // AccountLogFilePath.
                Assert.Contains("[A01] filled", File.ReadAllText(orderLog.AccountLogFilePath));
            }
        }

        [Fact]
        public void SettingsGiveTheirDefaultWhenAbsentAndTheStoredValueWhenSet()
        {
            using (new FrameworkTestFolder())
            {
                var setting = new GobalSetting();
                Assert.Equal(MenuGroupItems.ItemOrder_OrderTicketView, setting.OrderBoxType);
                Assert.Equal(600000, setting.TimeToUnSub);
                Assert.Equal(0, setting.AvgPriceShowDigitLength);
                // Unset: the order manager's OrderManager_IsDecimal, "1" by default, whole numbers.
                Assert.Equal(MarginIsIntegerTypeEnum.Integer, setting.MarginIsIntegerType);
                Assert.Equal("1", setting.MarginLevelCal);
                Assert.Equal(new List<int> { 3, 5, 10, 30 }, setting.TechnologyChartAutoRefreshSeconds);
                Assert.Empty(setting.GetHistoryOpenCloseTimeData());
                // With no dictionary file present, the passed default comes back.
                Assert.Equal("Stock", setting.GetResource("AccountType.S", "Stock"));

                Func.SetAppGlobalPermanentData("OrderBoxType", "1");
                Func.SetAppGlobalPermanentData("AvgPriceShowDigitLength", "2");
                // Stored as JSON that maps a symbol to a list of session strings;
                // GetHistoryOpenCloseTimeData returns it as a dictionary of lists.
                Func.SetAppGlobalPermanentData("HistoryOpenCloseTimeData", "{\"TC.F.TWF.FITX\":[\"20200301:08:45~13:45\"]}");
                var changed = new List<string>();
                // Subscribed after the stores, so only notices raised by the reads and clears
                // below are counted.
                setting.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

                // The stored "1" maps OrderBoxType to the flash order item; while unset it was the
                // ticket view.
                Assert.Equal(MenuGroupItems.ItemOrder_FlashOrders, setting.OrderBoxType);
                Assert.Equal("20200301:08:45~13:45", setting.GetHistoryOpenCloseTimeData()["TC.F.TWF.FITX"][0]);
                // The digits are kept until the order service clears them on the launcher's notice.
                Assert.Equal(0, setting.AvgPriceShowDigitLength);
                setting.ClearAvgPriceShowDigitLength();
                Assert.Equal(2, setting.AvgPriceShowDigitLength);
                // Only the Clear call raised a notice; the reads of OrderBoxType and the history
                // data raised none.
                Assert.Equal(new[] { nameof(GobalSetting.AvgPriceShowDigitLength) }, changed);
                // The launcher's "margin as integer" box unticked.
                Func.SetAppGlobalPermanentData("MarginIsInteger", "0");
                setting.ClearMarginIsIntegerType();
                Assert.Equal(MarginIsIntegerTypeEnum.N2, setting.MarginIsIntegerType);
            }
        }

        [Fact]
        public void AStringOfTheCultureIsFoundByItsJoinedKeysAndAnAbsentOneGivesItsKey()
        {
            using (new FrameworkTestFolder())
            {
                // Prop.AppDictionariesAPath is the folder LanguageSupport reads for the culture's
                // dictionaries in this test.
                Directory.CreateDirectory(Prop.AppDictionariesAPath);
                File.WriteAllText(Path.Combine(Prop.AppDictionariesAPath, "Strings.xaml"),
                    "<ResourceDictionary xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"" +
                    " xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns:sys=\"clr-namespace:System;assembly=mscorlib\">" +
                    "<sys:String x:Key=\"RTDService.Bid\">Bid</sys:String></ResourceDictionary>");
                var language = new LanguageSupport();

                Assert.Equal("Bid", language.GetString("RTDService.Bid"));
                Assert.Equal("Bid", language.GetString("RTDService", "Bid"));
                // An absent key comes back as the key itself, not null or empty.
                Assert.Equal("RTDService.Ask", language.GetString("RTDService.Ask"));
            }
        }
    }
}
