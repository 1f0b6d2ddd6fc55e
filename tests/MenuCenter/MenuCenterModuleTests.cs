using MenuCenter;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Interfaces.Menu;
using Xunit;

namespace Client.Tests.MenuCenter
{
    // MenuManager itself does not load under Mono: it implements IMenuManager.MakeMenu, whose
    // signature names WPF's RoutedEventHandler. Its registry is followed through the code.
    public class MenuCenterModuleTests
    {
        [Fact]
        public void EveryModuleThatResolvesTheMenuFactoryGetsTheOneFactory()
        {
            var container = new UnityContainerExtension();
            var catalog = new ModuleCatalog();
            catalog.AddModule(typeof(MenuCenterModule));
            new ModuleManager(catalog, container).Run();

            var first = container.Resolve<IMenuManagerFactory>();

            Assert.IsType<MenuManagerFactory>(first);
            Assert.Same(first, container.Resolve<IMenuManagerFactory>());
            Assert.Equal("MenuManager", first.GetMainMenuName());
        }
    }
}
