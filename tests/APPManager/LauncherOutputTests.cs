using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Client.Tests.APPManager
{
    /// <summary>
    /// The launcher's build output as DoSystemUpdate finds it: the updater, UpdateI4Framework.exe
    /// (a host copy), beside AppManager.exe, with the settings file that names 015's control and
    /// the program to start again, and 015's assembly that holds it; the default culture's
    /// dictionary with the logo that the updater copies into its folder UpdateAppManager\ (and the
    /// tray icon shows), and the images the tray menu loads beside it.
    /// </summary>
    public class LauncherOutputTests
    {
        [Fact]
        public void TheUpdaterStandsBesideTheLauncherWithItsSettingsFile()
        {
            // The tests build into tests\bin\<configuration>\net48, the launcher into 014's.
            DirectoryInfo output = new FileInfo(typeof(LauncherOutputTests).Assembly.Location).Directory;
            string launcher = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "014_APPManager", "bin", output.Parent.Name, output.Name);

            Assert.True(File.Exists(Path.Combine(launcher, "AppManager.exe")), launcher);
            Assert.True(File.Exists(Path.Combine(launcher, "UpdateI4Framework.exe")));
            Assert.True(File.Exists(Path.Combine(launcher, "UpdateAppManager.dll")));
            var settings = XDocument.Load(Path.Combine(launcher, "UpdateI4Framework.exe.config")).Descendants("setting")
                .ToDictionary(e => (string)e.Attribute("name"), e => (string)e.Element("value"));
            Assert.Equal("UpdateAppManager.UserControl1, UpdateAppManager", settings["MainControl"]);
            Assert.Equal("AppManager.exe", settings["FinalExeName"]);
            Assert.True(File.Exists(Path.Combine(launcher, "zh-CHT", "Dictionaries", "Dictionary.xaml")));
            Assert.True(File.Exists(Path.Combine(launcher, "zh-CHT", "Dictionaries", "Images", "AppLogo.ico")));
            foreach (string item in new[] { "account", "quote", "apps", "setting", "web", "help", "unlock", "log", "exit" })
                Assert.True(File.Exists(Path.Combine(launcher, "zh-CHT", "Dictionaries", "Images", "systemtray_" + item + ".png")), item);
            Assert.True(Directory.Exists(Path.Combine(launcher, "UpdateAppManager")));
        }
    }
}
