/*
 * Exposes WPF styling: the resource dictionary, one icon per MenuGroup and control templates
 * looked up by string key.
 */
namespace Puzzle.Predefine.Interfaces.Infrastructure.Style
{
    public interface IStyleManager
    {
        System.Windows.ResourceDictionary GetResourceDictionary();

        object GetIcon(Puzzle.Predefine.Enum.Menu.MenuGroup menuGroup);

        System.Windows.Controls.ControlTemplate GetControlTemplate(string key);
    }
}
