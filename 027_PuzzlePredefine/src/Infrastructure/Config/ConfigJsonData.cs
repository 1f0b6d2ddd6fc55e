using Puzzle.Predefine.Utilities;

namespace Predefine.Domains.Infrastructure.ConfigData
{
    /// <summary>
    /// Base of the settings classes a config store keeps as JSON.
    /// </summary>
    public class ConfigJsonData
    {
        /// <summary>This object as JSON ("" when it cannot be written).</summary>
        public string Serializable()
        {
            return Utility.SerializableToJson(this);
        }

        /// <summary>
        /// The settings that the JSON text holds; this object when the text holds none (empty,
        /// null or unreadable), so a widget without saved settings keeps its defaults.
        /// </summary>
        public T Deserializable<T>(string data) where T : ConfigJsonData
        {
            return Utility.DeserializableFromJson<T>(data) ?? this as T;
        }
    }
}
