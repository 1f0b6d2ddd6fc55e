/*
 * Runs the workspace start headless and checks that every catalogued module either initializes on
 * the container's own registrations or is set aside because it needs WPF. NoWindowStart hooks the
 * module manager's load-completed event while the catalogue is configured, which comes before Run
 * loads any module. Only WPF-related failures are marked handled, and their module names go into
 * NotLoadable. The test then checks those names against the catalogue, and checks that the service
 * locator returns the container's own instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Client.Tests.I4Framework;
using CommonServiceLocator;
using Master2;
using Prism.Modularity;
using Puzzle.Predefine.Interfaces.Services;
using Xunit;

namespace Client.Tests.Starts
{
    [Collection("I4Framework")]
    public class WorkspaceStartTests
    {
        [Fact]
        public void EveryCataloguedModuleThatLoadsHereStartsOnTheStartsRegistrations()
        {
            using (new FrameworkTestFolder())
            {
                var start = new NoWindowStart();

                start.Run();

                // A module that resolves a service nobody registered fails the run: the container
                // refuses an interface it has no mapping for.
                ModuleInfo[] modules = start.Container.Resolve<IModuleCatalog>().Modules.ToArray();
                Assert.Equal("MenuCenterModule", modules[0].ModuleName);
                // The module name is the failure message, so a module that neither initialized nor
                // was set aside is named in the report.
                Assert.All(modules, m => Assert.True(m.State == ModuleState.Initialized || start.NotLoadable.Contains(m.ModuleName), m.ModuleName));
                // At least one module must initialize, so the test cannot pass by setting every
                // module aside.
                Assert.Contains(modules, m => m.State == ModuleState.Initialized);
                // The parts that reach their services through the locator get the container's.
                Assert.Same(start.Container.Resolve<IModuleManager>(), ServiceLocator.Current.GetInstance<IModuleManager>());
                Assert.Same(start.Container.Resolve<IGobalSetting>(), ServiceLocator.Current.GetInstance<IGobalSetting>());
            }
        }

        /// <summary>The start without its window; modules whose classes name WPF types are set aside.</summary>
        private sealed class NoWindowStart : WorkspaceBootstrapper
        {
            public readonly List<string> NotLoadable = new List<string>();

            public NoWindowStart() : base(null)
            {
            }

            protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
            {
                base.ConfigureModuleCatalog(moduleCatalog);
                // The handler has to be attached before Run loads modules, which is why it is
                // added here, after the base class fills the catalogue.
                Container.Resolve<IModuleManager>().LoadModuleCompleted += (sender, e) =>
                {
                    if (e.Error != null && NeedsWpf(e.Error))
                    {
                        // Marking the error handled keeps Prism's module manager from rethrowing
                        // it. Any other load error stays unhandled and fails the run.
                        e.IsErrorHandled = true;
                        NotLoadable.Add(e.ModuleInfo.ModuleName);
                    }
                };
            }

            private static bool NeedsWpf(Exception error)
            {
                // The inner-exception chain is walked because the WPF failure can arrive wrapped
                // in another exception.
                for (Exception ex = error; ex != null; ex = ex.InnerException)
                {
                    // A null file name is treated as empty, so it never counts as a Presentation
                    // assembly.
                    if (ex is TypeLoadException || (ex is FileNotFoundException missing && (missing.FileName ?? "").StartsWith("Presentation")))
                        return true;
                }
                return false;
            }
        }
    }
}
