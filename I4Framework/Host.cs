using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using static I4Framework.Define;

namespace I4Framework
{
    /// <summary>
    /// The program's start (I4Framework.exe, and its copies AppManager.exe, UpdateI4Framework.exe):
    /// it runs the framework app its settings file names (HostSettings) inside its main window.
    /// The apps are found by name, so the program depends on none of them. In order:
    ///   Start            Prop is set; the culture's dictionaries are merged
    ///   (built)          the main window (Prop.MainWindow), the app's main control in the main page
    ///                    (Prop.MainPage), the favourites popup when FavoriteApps.dll is there, and
    ///                    the components
    ///   ComponentsReady, LOADED_AGAIN, LOADED_COMMON_AGAIN, MainWindowReady, then the framework
    ///                    message "I4_SystemReady"
    ///   (shown)          when Prop.IsShowMainWindow is still set
    ///   MainWindowActived at each activation of the main window
    /// Each is raised on the static I4EventInitialize(I4EventArgs) of the main control's class and
    /// of each component class that declares one.
    /// </summary>
    public static class Host
    {
        private static readonly List<Type> receivers = new List<Type>();
        private static readonly List<object> components = new List<object>();

        [STAThread]
        public static int Main(string[] args)
        {
            Assembly self = typeof(Host).Assembly;
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                // A copy of the program under another name is still the assembly the apps
                // reference; an assembly asked for at another version than the one beside the
                // program (the parts' packages ask for several) is the one beside the program.
                string name = new AssemblyName(e.Name).Name;
                if (name == self.GetName().Name) return self;
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            HostSettings settings = HostSettings.Load(self.Location, args);
            Type mainControl = settings.MainControl == "" ? null : Type.GetType(settings.MainControl, false);
            if (mainControl == null)
            {
                Func.SystemLogger(LogStatus.ERROR, typeof(Host), "[Main] no app to run: MainControl=" + settings.MainControl);
                return 1;
            }
            receivers.Add(mainControl);
            foreach (string name in settings.Components)
            {
                Type component = Type.GetType(name, false);
                if (component != null) receivers.Add(component);
                else Func.SystemLogger(LogStatus.WARN, typeof(Host), "[Main] component not found: " + name);
            }

            Application application = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            if (Directory.Exists(Prop.AppDictionariesAPath))
            {
                foreach (string file in Directory.GetFiles(Prop.AppDictionariesAPath, "*.xaml"))
                    Func.LoadResourceDictionary(file);
            }
            Raise(Status.Start);

            HostWindow window = new HostWindow();
            Prop.MainWindow = window;
            application.MainWindow = window;
            object control = Activator.CreateInstance(mainControl);
            Page page = control as Page ?? new Page { Content = control };
            // The apps look their named parts up on the main page (MainGrid, splitter2, ...): a
            // control wrapped in a page lends the page its names.
            if (!(control is Page) && NameScope.GetNameScope((DependencyObject)control) is System.Windows.Markup.INameScope names) NameScope.SetNameScope(page, names);
            Prop.MainPage = page;
            window.main_frame.Content = page;
            // The favourites popup (FavoriteApps.dll beside the program) sits before the title-bar buttons.
            Type favorites = Type.GetType("FavoriteApps.UserControl1, FavoriteApps", false);
            if (favorites != null) window.stackPanel_buttons.Children.Insert(0, (UIElement)Activator.CreateInstance(favorites));
            foreach (Type component in receivers.GetRange(1, receivers.Count - 1))
            {
                if (component.GetConstructor(Type.EmptyTypes) != null) components.Add(Activator.CreateInstance(component));
            }

            Raise(Status.ComponentsReady);
            Raise(Status.LOADED_AGAIN);
            Raise(Status.LOADED_COMMON_AGAIN);
            Raise(Status.MainWindowReady);
            // The services that connect once the system is up (quote, order, Greeks) wait for this.
            Func.SendMessage(typeof(Host), MessageType.Framework, null, "I4_SystemReady");
            window.Activated += (sender, e) => Raise(Status.MainWindowActived);
            if (Prop.IsShowMainWindow) window.Show();
            // The program ends with its main window, whatever worker threads the apps still run.
            int exitCode = application.Run();
            Environment.Exit(exitCode);
            return exitCode;
        }

        private static void Raise(Status status)
        {
            foreach (Type type in receivers)
            {
                MethodInfo handler = type.GetMethod("I4EventInitialize", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(I4EventArgs) }, null);
                try
                {
                    handler?.Invoke(null, new object[] { new I4EventArgs(status) });
                }
                catch (TargetInvocationException ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, type, "[I4EventInitialize] " + status + ": " + (ex.InnerException ?? ex));
                }
            }
        }
    }
}
