/*
 * Docking control: save and load layouts to a file path, float or dock by MenuContext, and toggle
 * docking through EnableDock.
 */
namespace Puzzle.Interfaces.Infrastructure
{
    public interface IDockManager
    {
        string Name { get; set; }
        bool EnableDock { get; set; }
        void SaveLayout(string fileFullName);
        void LoadLayout(string fileFullName);
        void Float(global::Puzzle.Predefine.Domains.Menu.MenuContext menuContext);
        void Dock(global::Puzzle.Predefine.Domains.Menu.MenuContext menuContext);
    }
}
