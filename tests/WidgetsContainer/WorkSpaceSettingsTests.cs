using System;
using System.IO;
using Puzzle.Infrastructure;
using WidgetsContainer;
using Xunit;

namespace Client.Tests.WidgetsContainer
{
    // The rest of 042's jobs live in WidgetsContainerControl, a WPF UserControl that does not load
    // under Mono: the recent lists (SaveRecent / GetRecent), the child-window arguments
    // (StartChildProcess / GetWorkSpaceName) and their topic messages (QuoteAPI_OnSetTopic) are
    // followed through the code.
    public class WorkSpaceSettingsTests
    {
        [Fact]
        public void WorkSpaceSettingsSavedByTheConfigStoreAreReadBackUnderTheNameTheWorkspaceReads()
        {
            var store = new ConfigStore();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WorkSpace", nameof(WorkSpaceSettings));
            File.Delete(file);
            try
            {
                // Nothing saved yet: the workspace starts a fresh list.
                Assert.Null(store.GetPublicConfig<WorkSpaceSettings>());

                var saved = new WorkSpaceSettings { Last = "page_desk" };
                saved.AllWorkSpace.Add("page_desk");
                saved.AllWorkSpace.Add("page_night");
                store.SavePublicConfig(saved);

                var read = store.GetPublicConfig<WorkSpaceSettings>();

                Assert.Equal("page_desk", read.Last);
                Assert.Equal(new[] { "page_desk", "page_night" }, read.AllWorkSpace);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
