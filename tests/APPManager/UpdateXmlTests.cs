using System;
using System.Collections.Generic;
using System.IO;
using APPManager;
using Xunit;

namespace Client.Tests.APPManager
{
    /// <summary>
    /// update.xml, the launcher's record of the installed versions: written as a plain property
    /// list and read back; a file that is not plain XML goes to the native decryptor, which is
    /// not here, so nothing is read from it.
    /// </summary>
    public class UpdateXmlTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "update-xml-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public UpdateXmlTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WrittenVersionsAreReadBackAndAWriteReplacesTheList()
        {
            UpdateXmlFile.Write(folder, new Dictionary<string, string> { { "TCoreKey", "SYS.TCoreRelease" }, { "TCoreCurrVer", "1.0.0.1" }, { "TCoreNewVer", "1.0.0.2" } }, "");
            Assert.Equal("<root>", File.ReadAllLines(folder + "update.xml")[0]);
            Assert.Equal(new Dictionary<string, string> { { "TCoreKey", "SYS.TCoreRelease" }, { "TCoreCurrVer", "1.0.0.1" }, { "TCoreNewVer", "1.0.0.2" } }, UpdateXmlFile.Read(folder, ""));

            UpdateXmlFile.Write(folder, new Dictionary<string, string> { { "TCoreCurrVer", "1.0.0.2" } }, "");
            Assert.Equal(new Dictionary<string, string> { { "TCoreCurrVer", "1.0.0.2" } }, UpdateXmlFile.Read(folder, ""));
        }

        [Fact]
        public void NoFileOrAnEncryptedOneGivesAnEmptyList()
        {
            Assert.Empty(UpdateXmlFile.Read(folder, ""));

            File.WriteAllText(folder + "update.xml", "x3Q9v0Lk\n<property key=\"TCoreCurrVer\" value=\"1.0.0.1\" />");
            Assert.Empty(UpdateXmlFile.Read(folder, ""));
        }
    }
}
