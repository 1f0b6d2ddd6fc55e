using System.Threading.Tasks;
using Predefine.Domains.Infrastructure.ConfigData;

namespace Predefine.Interfaces.Infrastructure.Config
{
    /// <summary>
    /// Where widgets keep their settings: public settings are typed objects stored by name, private
    /// ones are text stored by key.
    /// </summary>
    public interface IConfigStore
    {
        /// <summary>
        /// The settings stored under name (the type's own name when none is given), or null.
        /// </summary>
        T GetPublicConfig<T>(string name = null) where T : ConfigJsonData;

        void SavePublicConfig(ConfigJsonData config, string name = null);

        /// <summary>
        /// The text stored under key, or null.
        /// </summary>
        Task<string> GetPrivateConfig(string key);

        void SavePrivateConfig(string key, string value);
    }
}
