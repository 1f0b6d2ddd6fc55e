/*
 * Checks resource lookup by key against a Strings.xaml written into the current culture's
 * Dictionaries folder under the test root. Keys present in the file return the file's text even
 * when a default is passed. An absent key returns the passed default, or null when no default is
 * given.
 */
using System.IO;
using I4Framework;
using Xunit;

namespace Client.Tests.I4Framework
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so tests that share the framework's
    /// static settings and paths do not interleave.
    /// </summary>
    [Collection("I4Framework")]
    public class ResourceTests
    {
        [Fact]
        public void AKeyIsLookedUpInTheCultureDictionariesAndFallsBackToTheDefault()
        {
            using (FrameworkTestFolder folder = new FrameworkTestFolder())
            {
                // Where the install keeps them, as the launcher and the updater read them:
                // <root>\<culture>\Dictionaries.
                string dictionaries = Path.Combine(folder.Root, Prop.AppCulture, "Dictionaries");
                Directory.CreateDirectory(dictionaries);
                File.WriteAllText(Path.Combine(dictionaries, "Strings.xaml"),
                    "<ResourceDictionary xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"" +
                    " xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns:sys=\"clr-namespace:System;assembly=mscorlib\">" +
                    "<sys:String x:Key=\"APPM.k001\">App List</sys:String><sys:String x:Key=\"APPM.k002\">Update</sys:String>" +
                    "<SolidColorBrush x:Key=\"BuyBG\" Color=\"Red\" /></ResourceDictionary>");

                // The file's entry wins over the default passed as the second argument.
                Assert.Equal("App List", Func.GetResource("APPM.k001", "APP List (default)"));
                Assert.Equal("Update", Func.GetResource("APPM.k002"));
                Assert.Equal("Close Position", Func.GetResource("CancelPositionStrategy", "Close Position"));
                Assert.Null(Func.GetResource("APPM.k999"));
            }
        }
    }
}
