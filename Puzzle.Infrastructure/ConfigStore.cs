using I4Framework;
using Newtonsoft.Json;
using Predefine.Domains.Infrastructure.ConfigData;
using Predefine.Interfaces.Infrastructure.Config;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Puzzle.Infrastructure
{
    /// <summary>
    /// Public settings are JSON files named after the settings in the WorkSpace folder beside the
    /// program, where the widgets container lists its pages (a name that is a full path is that
    /// file). Private settings are text in the app's permanent data (I4Framework).
    /// </summary>
    public class ConfigStore : IConfigStore
    {
        private static string PublicFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WorkSpace", name);
        }

        public T GetPublicConfig<T>(string name = null) where T : ConfigJsonData
        {
            string file = PublicFile(name ?? typeof(T).Name);
            return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : null;
        }

        public void SavePublicConfig(ConfigJsonData config, string name = null)
        {
            string file = PublicFile(name ?? config.GetType().Name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(config, Formatting.Indented));
        }

        public Task<string> GetPrivateConfig(string key)
        {
            return Task.FromResult(Func.GetAppPermanentData(key, null));
        }

        public void SavePrivateConfig(string key, string value)
        {
            Func.SetAppPermanentData(key, value);
        }
    }
}
