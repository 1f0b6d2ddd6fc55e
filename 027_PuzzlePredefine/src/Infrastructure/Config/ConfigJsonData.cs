using Puzzle.Predefine.Utilities;

namespace Predefine.Domains.Infrastructure.ConfigData
{
    /// <summary>
    /// Base of the settings classes a config store keeps as JSON. Widgets keep their layout
    /// through it too: GetSettingString returns setting.Serializable(), SetSettingString reads it
    /// back with Deserializable.
    /// </summary>
    public class ConfigJsonData
    {
        /// <summary>This object as JSON ("" when it cannot be written).</summary>
        public string Serializable()
        {
            return Utility.SerializableToJson(this);
        }

        /// <summary>The T that the JSON text data holds; null when data does not parse.</summary>
        public T Deserializable<T>(string data)
        {
            return Utility.DeserializableFromJson<T>(data);
        }
    }
}
