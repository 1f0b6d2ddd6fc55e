/*
 * Serializes any object to JSON and reads JSON back into a typed value through Newtonsoft.Json,
 * using four prebuilt settings objects kept in a dictionary that the static constructor fills
 * once. Every ToJson and FromJson overload funnels into its three-argument form, which picks one
 * of the four settings from the formatting and type-name choices. The settings are shared by all
 * calls and are only read after construction.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace NorbeNor
{
    public static class Utility
    {
        /// <summary>
        /// Keyed by fixed text labels; the lookups in ToJson and FromJson must spell these labels
        /// exactly as they are added, or the indexer throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, JsonSerializerSettings> _jsonSettings;

        #region Constructors

        // TypeNameHandling is required so that the type information is serialized and the concrete type can be deserialized based on the json
        static Utility()
        {
            _jsonSettings = new Dictionary<string, JsonSerializerSettings>();
            // All four settings ignore reference loops, so a property that points back to an
            // object already being written is skipped instead of raising an error.
            JsonSerializerSettings settings1 = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = Formatting.None
            };

            JsonSerializerSettings settings2 = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = Formatting.Indented
            };

            JsonSerializerSettings settings3 = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.All,
                Formatting = Formatting.None
            };

            // Only this indented variant writes full assembly-qualified type names. The compact
            // variant keeps the Newtonsoft default of simple assembly names, so the same object
            // gets different $type values depending on formatting.
            JsonSerializerSettings settings4 = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.All,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full,
                Formatting = Formatting.Indented
            };

            _jsonSettings.Add("Formatting.None", settings1);
            _jsonSettings.Add("Formatting.Indented", settings2);
            _jsonSettings.Add("Formatting.None And TypeNameHandling.All", settings3);
            _jsonSettings.Add("Formatting.Indented And TypeNameHandling.All", settings4);
        }

        #endregion

        /// <summary>
        /// Converts the value to its Json equivalent
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToJson(this Object value)
        {
            // Only this overload catches exceptions: any serialization failure, such as a getter
            // that throws, yields an empty string, while the overloads taking arguments let the
            // exception reach the caller.
            try
            {
                return value.ToJson(Formatting.None, TypeNameHandling.None);
            }
            catch
            {
                return string.Empty;
            }

        }


        /// <summary>
        /// Converts the specified value to json
        /// </summary>
        /// <param name="value"></param>
        /// <param name="formatting"></param>
        /// <returns></returns>
        public static string ToJson(this Object value, Formatting formatting)
        {
            // Never sends type names and does not swallow errors, unlike the one-argument
            // overload; a null value serializes to the text "null".
            return value.ToJson(formatting, TypeNameHandling.None);
        }

        /// <summary>
        /// Converts the specified value to it's Json equivalent
        /// </summary>
        /// <param name="value"></param>
        /// <param name="formatting"></param>
        /// <param name="typeNameHandling"></param>
        /// <returns></returns>
        public static string ToJson(this Object value, Formatting formatting, TypeNameHandling typeNameHandling)
        {
            string result;

            if (formatting == Formatting.Indented)
            {
                // Only TypeNameHandling.All selects a type-naming setting; any other value, for
                // example Auto or Objects, falls to the default branch and writes no type names at
                // all.
                switch (typeNameHandling)
                {
                    case TypeNameHandling.All:
                        result = JsonConvert.SerializeObject(value, _jsonSettings["Formatting.Indented And TypeNameHandling.All"]);
                        break;
                    default:
                        result = JsonConvert.SerializeObject(value, _jsonSettings["Formatting.Indented"]);
                        break;
                }
            }
            else
            {
                switch (typeNameHandling)
                {
                    case TypeNameHandling.All:
                        result = JsonConvert.SerializeObject(value, _jsonSettings["Formatting.None And TypeNameHandling.All"]);
                        break;
                    default:
                        result = JsonConvert.SerializeObject(value, _jsonSettings["Formatting.None"]);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts the current string to the specified type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T FromJson<T>(this string value)
        {
            // Has no catch, so malformed input throws from JsonConvert instead of returning
            // default(T).
            return value.FromJson<T>(Formatting.None, TypeNameHandling.None);
        }

        /// <summary>
        /// Converts the current string to the specified type using the specified settings
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="formatting"></param>
        /// <param name="typeNameHandling"></param>
        /// <returns></returns>
        public static T FromJson<T>(this string value, Formatting formatting, TypeNameHandling typeNameHandling)
        {
            T result = default(T);

            // Formatting only changes how JSON is written, so when reading it merely chooses which
            // stored settings to pass. The type-name choice is what changes the result, since with
            // All a $type value in the text decides which concrete type is created.
            if (formatting == Formatting.Indented)
            {
                switch (typeNameHandling)
                {
                    case TypeNameHandling.All:
                        result = JsonConvert.DeserializeObject<T>(value, _jsonSettings["Formatting.Indented And TypeNameHandling.All"]);
                        break;
                    default:
                        result = JsonConvert.DeserializeObject<T>(value, _jsonSettings["Formatting.Indented"]);
                        break;
                }
            }
            else
            {
                switch (typeNameHandling)
                {
                    case TypeNameHandling.All:
                        result = JsonConvert.DeserializeObject<T>(value, _jsonSettings["Formatting.None And TypeNameHandling.All"]);
                        break;
                    default:
                        result = JsonConvert.DeserializeObject<T>(value, _jsonSettings["Formatting.None"]);
                        break;
                }
            }

            return result;
        }
    }
}
