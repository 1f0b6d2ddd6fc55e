/*
 * Returns one string for a variable-length list of keys.
 */
namespace Puzzle.Predefine.Interfaces.Culture
{
    public interface ILanguageSupport
    {
        string GetString(params string[] keys);
    }
}
