using System.Collections.Generic;
using System.IO;

namespace I4Framework
{
    /// <summary>
    /// The settings store. Every kind of data is a property file under Prop's folders and survives a
    /// restart:
    ///   global permanent data   AppGlobalRootPath\I4Framework.PermanentData.xml (shared by the install)
    ///   app permanent data      AppUsersPath\I4Framework.PermanentData.xml
    ///   app property            AppUsersPath\I4Framework.Property.xml
    ///   common property         AppGlobalRootPath\Users\I4Framework.CommonProperty.xml (all apps)
    ///   common default property AppRootPath\I4Framework.CommonProperty_default.xml (read only)
    /// A key that is absent gives the caller's default.
    /// </summary>
    public static partial class Func
    {
        private static readonly Dictionary<string, PropertyFile> propertyFiles = new Dictionary<string, PropertyFile>();

        private static PropertyFile GlobalPermanentFile => PropertyFileAt(Prop.AppGlobalRootPath, "I4Framework.PermanentData.xml");
        private static PropertyFile AppPermanentFile => PropertyFileAt(Prop.AppUsersPath, "I4Framework.PermanentData.xml");
        private static PropertyFile AppPropertyFile => PropertyFileAt(Prop.AppUsersPath, "I4Framework.Property.xml");
        private static PropertyFile CommonPropertyFile => PropertyFileAt(Path.Combine(Prop.AppGlobalRootPath, "Users"), "I4Framework.CommonProperty.xml");
        private static PropertyFile CommonDefaultPropertyFile => PropertyFileAt(Prop.AppRootPath, "I4Framework.CommonProperty_default.xml");

        /// <summary>Global permanent data. reload reads the file again even when it seems unchanged.</summary>
        public static string GetAppGlobalPermanentData(string key, string defaultValue = "", bool reload = false)
        {
            return GlobalPermanentFile.Get(key, reload) ?? defaultValue;
        }

        public static void SetAppGlobalPermanentData(string key, string value)
        {
            GlobalPermanentFile.Set(key, value);
        }

        public static string GetAppPermanentData(string key, string defaultValue = "")
        {
            return AppPermanentFile.Get(key) ?? defaultValue;
        }

        public static void SetAppPermanentData(string key, string value)
        {
            AppPermanentFile.Set(key, value);
        }

        public static object GetAppProperty(string key, object defaultValue = null)
        {
            return (object)AppPropertyFile.Get(key) ?? defaultValue;
        }

        public static void SetAppProperty(string key, object value)
        {
            AppPropertyFile.Set(key, value?.ToString());
        }

        /// <summary>The user's common property, else its shipped default, else the caller's default.</summary>
        public static object GetAppCommonProperty(string key, object defaultValue = null)
        {
            return (object)CommonPropertyFile.Get(key) ?? CommonDefaultPropertyFile.Get(key) ?? defaultValue;
        }

        /// <summary>
        /// Stores a common property. The value is written at once whatever the callers pass as their
        /// third and fourth arguments.
        /// </summary>
        public static void SetAppCommonProperty(string key, object value, bool flag = true, object sender = null)
        {
            CommonPropertyFile.Set(key, value?.ToString());
        }

        /// <summary>The shipped default of a common property (what "restore defaults" goes back to).</summary>
        public static object GetAppCommonDefaultProperty(string key, object defaultValue = null)
        {
            return (object)CommonDefaultPropertyFile.Get(key) ?? defaultValue;
        }

        /// <summary>Reads the common properties again (another app may have changed them).</summary>
        public static void ReloadAppCommonProperty()
        {
            CommonPropertyFile.Get("", true);
        }

        private static PropertyFile PropertyFileAt(string folder, string name)
        {
            string path = Path.GetFullPath(Path.Combine(folder, name));
            lock (propertyFiles)
            {
                PropertyFile file;
                if (!propertyFiles.TryGetValue(path, out file))
                    propertyFiles[path] = file = new PropertyFile(path);
                return file;
            }
        }
    }
}
