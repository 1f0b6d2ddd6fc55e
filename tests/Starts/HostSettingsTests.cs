/*
 * Checks HostSettings.Load, which reads the settings file beside a given program path together
 * with the command-line arguments and sets the static Prop values. One test builds an install
 * folder as the launcher would, rewrites the settings file, loads it and checks Prop; the other
 * loads a program that has no settings file. Both run in the I4Framework collection because Prop
 * is shared.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Client.Tests.I4Framework;
using I4Framework;
using Xunit;

namespace Client.Tests.Starts
{
    [Collection("I4Framework")]
    public class HostSettingsTests
    {
        /// <summary>
        /// Prop's paths end with the platform's separator.
        /// </summary>
        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        [Fact]
        public void TheWorkspaceProgramRunsWithWhatTheLauncherWroteIntoItsSettingsFile()
        {
            // Kept so the finally block can restore it, since the load sets AppCulture.
            string culture = Prop.AppCulture;
            using (FrameworkTestFolder install = new FrameworkTestFolder())
            {
                try
                {
                    // The launcher keeps the culture in the install's global data, installs the
                    // workspace under <app>\Debug and writes its values into the shipped settings
                    // file as its AppBinary does.
                    Func.SetAppGlobalPermanentData("AppCulture", "en-US");
                    string app = Path.Combine(install.Root, "Master2", "Debug");
                    Directory.CreateDirectory(app);
                    string exe = Path.Combine(app, "I4Framework.exe");
                    // The settings file shipped beside the HostSettings assembly is the one the
                    // values are written into.
                    File.Copy(typeof(HostSettings).Assembly.Location + ".config", exe + ".config");
                    XDocument doc = XDocument.Load(exe + ".config");
                    Write(doc, "AppManager", install.Root + Sep);
                    Write(doc, "AppManagerRegister", "AppManager");
                    Write(doc, "AppID", "Master2");
                    // The service key reaches Prop.AppServiceKey exactly as written.
                    Write(doc, "ServiceKey", "c2VydmljZQ==");
                    doc.Save(exe + ".config");
                    // Prop.CommandLineArguments keeps these four arguments as given.
                    string[] args = { "SIM1", "Master2,key,en-US,user1,1,", "5f3a", "_" };

                    HostSettings settings = HostSettings.Load(exe, args);

                    Assert.Equal("Master2.Workspace, Master2", settings.MainControl);
                    Assert.Equal(new[] { "CommonControl.MainControl, CommonControl", "TCoreService.MemberListener, TCoreService" }, settings.Components);
                    Assert.Equal(args, Prop.CommandLineArguments);
                    // The root path is the program's folder with a trailing separator, while the
                    // global root and manager paths both come from the AppManager value.
                    Assert.Equal(app + Sep, Prop.AppRootPath);
                    Assert.Equal(install.Root + Sep, Prop.AppGlobalRootPath);
                    Assert.Equal(install.Root + Sep, Prop.AppManagerPath);
                    Assert.Equal("Master2", Prop.AppID);
                    Assert.Equal("AppManager", Prop.AppManagerRegister);
                    Assert.Equal("c2VydmljZQ==", Prop.AppServiceKey);
                    // The culture comes from the global data written at the start.
                    Assert.Equal("en-US", Prop.AppCulture);
                }
                finally
                {
                    // Resets the static values this load changed, so later tests in the collection
                    // start from the same state.
                    Prop.AppManagerPath = null;
                    Prop.AppCulture = culture;
                    Prop.CommandLineArguments = new string[0];
                }
            }
        }

        [Fact]
        public void ACopyWithoutItsSettingsFileRunsNothingAndKeepsToItsOwnFolder()
        {
            using (FrameworkTestFolder folder = new FrameworkTestFolder())
            {
                // The folder holds no UpdateI4Framework.exe.config.
                HostSettings settings = HostSettings.Load(Path.Combine(folder.Root, "UpdateI4Framework.exe"), new[] { "System[]Update" });

                Assert.Equal("", settings.MainControl);
                Assert.Empty(settings.Components);
                Assert.Equal(folder.Root + Sep, Prop.AppRootPath);
                // Without a settings file there is no main control, no component and an empty
                // service key, and the root is the program's own folder.
                Assert.Equal("", Prop.AppServiceKey);
            }
        }

        private static void Write(XDocument doc, string name, string value)
        {
            // First throws InvalidOperationException when no setting has that name, so a renamed
            // setting stops the test here.
            doc.Descendants("setting").First(e => (string)e.Attribute("name") == name).Element("value").Value = value;
        }
    }
}
