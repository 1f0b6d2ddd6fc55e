using System.Linq;
using APPManager;
using Xunit;

namespace Client.Tests.APPManager
{
    /// <summary>
    /// The launcher's data classes that load without WPF: the checkable tree of the invest-group
    /// setting and the product names of the exercise and quote-alert rows. (The app service-key
    /// check sits in MainContent.ExecuteApp, a WPF control, so it is followed through the code.)
    /// </summary>
    public class LauncherDataTests
    {
        private static Treenotes Node(string id, Treenotes parent = null)
        {
            Treenotes node = new Treenotes { Id = id, Name = id, Parent = parent };
            parent?.Children.Add(node);
            return node;
        }

        [Fact]
        public void CheckingCascadesDownAndTheLastChildChecksItsParent()
        {
            Treenotes root = Node("root");
            Treenotes a = Node("a", root);
            Treenotes b = Node("b", root);
            Treenotes a1 = Node("a1", a);
            Treenotes a2 = Node("a2", a);

            a.IsChecked = true;
            Assert.True(a1.IsChecked && a2.IsChecked);
            Assert.False(root.IsChecked);

            b.IsChecked = true;
            Assert.True(root.IsChecked);

            // Pre-order: each checked node before its descendants.
            Assert.Equal(new[] { "root", "a", "a1", "a2", "b" }, root.GetCheckedNote().Select(n => n.Id));
        }

        [Fact]
        public void UncheckingAChildUnchecksItsAncestorsOnly()
        {
            Treenotes root = Node("root");
            Treenotes a = Node("a", root);
            Treenotes b = Node("b", root);
            Treenotes a1 = Node("a1", a);
            Treenotes a2 = Node("a2", a);
            TreeViewerModel model = new TreeViewerModel();
            model.Trees.Add(root);

            model.AllChecked = true;
            Assert.True(new[] { root, a, b, a1, a2 }.All(n => n.IsChecked));

            a1.IsChecked = false;
            Assert.False(a.IsChecked);
            Assert.False(root.IsChecked);
            Assert.True(a2.IsChecked);
            Assert.True(b.IsChecked);
            Assert.Equal(new[] { "a2", "b" }, model.GetCheckNotes().Select(n => n.Id));
        }

        [Fact]
        public void ProductNamesFallBackToTheIdWithoutAPrefixOrAName()
        {
            // Only TC.S/F/O ids are looked up; here the lookup has no name, so every row shows its id.
            OptionExerciseData exercise = new OptionExerciseData("", "", "", "", "TC.O.SSE.510050.202312.C.2.5", "510050", "", "", "", "", "", "");
            Assert.Equal("TC.O.SSE.510050.202312.C.2.5", exercise.PRODUCT_OPT_ID);
            Assert.Equal("510050", exercise.PRODUCT_STK_ID);
            Assert.Equal("TC.O.SSE.510050.202312.C.2.5", exercise.ID);
            exercise.OPT_ID = "";
            Assert.Equal("510050", exercise.ID);

            QuoteAlertData alert = new QuoteAlertData("1", "20240102", "093000", "093000", "TC.F.TWF.FITX.202401", ">", "17500");
            Assert.Equal("TC.F.TWF.FITX.202401", alert.Product);
        }
    }
}
