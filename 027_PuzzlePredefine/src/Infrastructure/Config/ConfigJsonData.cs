using Newtonsoft.Json;

namespace Predefine.Domains.Infrastructure.ConfigData
{
    /// <summary>
    /// Base of the settings classes a config store keeps as JSON. Widgets also keep their page
    /// settings as this JSON text (Serializable, then Deserializable on restore).
    /// </summary>
    public class ConfigJsonData
    {
        public string Serializable()
        {
            return JsonConvert.SerializeObject(this);
        }

        public T Deserializable<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
