using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace I4Framework
{
    /// <summary>
    /// What the host runs, read from the program's settings file (&lt;exe&gt;.config, whose
    /// &lt;setting name="..."&gt;&lt;value&gt;...&lt;/value&gt;&lt;/setting&gt; entries the launcher and the
    /// updater also write) and its arguments. One program file runs every framework app: each app
    /// ships its settings file beside I4Framework.exe in its own folder, and the launcher and the
    /// updater, which share the launcher's folder, run copies named AppManager.exe and
    /// UpdateI4Framework.exe beside theirs.
    ///   MainControl         the app's main control, "Namespace.Class, Assembly" (a Page becomes the main page)
    ///   Components          further classes, ';'-separated, whose I4EventInitialize the host raises too;
    ///                       those with a parameterless constructor are created (006's MemberListener)
    ///   AppID, AppManager, AppManagerRegister, ServiceKey, FinalExeName, MainWindowTitle   Prop's values
    /// Kept apart from the window so that reading it loads no WPF assembly.
    /// </summary>
    public sealed class HostSettings
    {
        private HostSettings(string mainControl, string[] components)
        {
            MainControl = mainControl;
            Components = components;
        }

        public string MainControl { get; }

        public string[] Components { get; }

        /// <summary>
        /// Sets Prop from the settings file beside exePath and from the arguments (without the
        /// program's name): the app's folder is the program's, the install's (AppGlobalRootPath,
        /// AppManagerPath) is the launcher's folder that the launcher writes as AppManager, and the
        /// culture is the one the launcher keeps in the global data. The service key is kept as
        /// given; the apps check it.
        /// </summary>
        public static HostSettings Load(string exePath, string[] args)
        {
            Dictionary<string, string> settings = Read(exePath + ".config");
            Prop.AppRootPath = Path.GetDirectoryName(Path.GetFullPath(exePath));
            Prop.CommandLineArguments = args ?? new string[0];
            string appManager = Value(settings, "AppManager");
            if (appManager != "")
            {
                Prop.AppManagerPath = appManager;
                Prop.AppGlobalRootPath = appManager;
            }
            Prop.AppID = Value(settings, "AppID");
            Prop.AppManagerRegister = Value(settings, "AppManagerRegister");
            Prop.AppServiceKey = Value(settings, "ServiceKey");
            Prop.FinalExeName = Value(settings, "FinalExeName");
            Prop.MainWindowTitle = Value(settings, "MainWindowTitle");
            string culture = Func.GetAppGlobalPermanentData("AppCulture", "");
            if (culture != "") Prop.AppCulture = culture;

            string[] components = Value(settings, "Components").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(c => c.Trim()).Where(c => c != "").ToArray();
            return new HostSettings(Value(settings, "MainControl"), components);
        }

        private static Dictionary<string, string> Read(string file)
        {
            var settings = new Dictionary<string, string>();
            if (!File.Exists(file)) return settings;
            foreach (XElement setting in XDocument.Load(file).Descendants("setting"))
            {
                string name = (string)setting.Attribute("name");
                if (name != null) settings[name] = ((string)setting.Element("value") ?? "").Trim();
            }
            return settings;
        }

        private static string Value(Dictionary<string, string> settings, string name)
        {
            string value;
            return settings.TryGetValue(name, out value) ? value : "";
        }
    }
}
