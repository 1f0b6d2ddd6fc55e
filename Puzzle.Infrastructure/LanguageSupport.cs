using I4Framework;
using Puzzle.Predefine.Interfaces.Culture;

namespace Puzzle.Infrastructure
{
    /// <summary>
    /// Strings of the current culture (Prop.AppCulture) through I4Framework's resources: the keys
    /// given are joined with "." into one key, and a key with no string gives the key itself.
    /// </summary>
    public class LanguageSupport : ILanguageSupport
    {
        public string GetString(params string[] keys)
        {
            string key = string.Join(".", keys);
            return Func.GetResource(key, key)?.ToString();
        }
    }
}
