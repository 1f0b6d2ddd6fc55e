/*
 * Passes menu names to ThreadSafeFactory's Fetch, with GetMenuManager as the creator that builds a
 * MenuManager carrying the name. "MenuManager" is the main menu's name, and the parameterless
 * FetchMenuManager fetches by it.
 */
using Puzzle.Predefine;
using Puzzle.Predefine.Interfaces.Menu;

namespace MenuCenter
{
    public class MenuManagerFactory : ThreadSafeFactory<string, IMenuManager>, IMenuManagerFactory
    {
        private static readonly string _defaultMainMenuName_ = "MenuManager";
        public MenuManagerFactory()
            : base(GetMenuManager)
        {
        }

        private static IMenuManager GetMenuManager(string name)
        {
            return new MenuManager(name);
        }

        public IMenuManager FetchMenuManager(string menuName)
        {
            return base.Fetch(menuName);
        }

        public string GetMainMenuName()
        {
            return _defaultMainMenuName_;
        }
        public IMenuManager FetchMenuManager()
        {
            return FetchMenuManager(GetMainMenuName());
        }
    }
}
