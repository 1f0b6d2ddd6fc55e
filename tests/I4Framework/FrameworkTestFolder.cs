using System;
using System.IO;

namespace Client.Tests.I4Framework
{
    /// <summary>
    /// A fresh install folder for one test: Prop's folders point into it, and it is removed after.
    /// Prop and Func keep static state, so the I4Framework tests share one collection.
    /// </summary>
    internal sealed class FrameworkTestFolder : IDisposable
    {
        public FrameworkTestFolder()
        {
            Root = Path.Combine(Path.GetTempPath(), "i4f-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            global::I4Framework.Prop.AppRootPath = Root;
            global::I4Framework.Prop.AppGlobalRootPath = Root;
            global::I4Framework.Prop.AppID = "TestApp";
            global::I4Framework.Prop.AppUsersRootPath = Path.Combine(Root, "Users", "TestApp");
            global::I4Framework.Prop.AppUsersPath = Path.Combine(Root, "Users", "TestApp");
            global::I4Framework.Prop.AppDictionariesAPath = null;
        }

        public string Root { get; }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
