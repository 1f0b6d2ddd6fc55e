/*
 * Resolves assemblies the runtime fails to find, first by returning one already loaded in the
 * current AppDomain with the same simple name and culture, then by loading bytes from a
 * Deflate-compressed manifest resource of the executing assembly, with symbols when a matching
 * resource exists. Attach subscribes ResolveAssembly to AppDomain.AssemblyResolve, and the static
 * constructor fills the resource-name tables before any resolution runs. Requested full names that
 * neither path satisfies are stored in a lock-guarded cache, so later requests for the same name
 * return null at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because ResolveAssembly runs on whichever thread triggered the failed
        /// load.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Keyed by the full requested name from ResolveEventArgs.Name; the stored value is always
        /// true and only key presence is checked.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Keys are lowercase simple names, prefixed by a culture name when the request carries
        /// one, matching the key built in ReadFromEmbeddedResources.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Optional per key: only asyncio and netmq have symbol resources, so the others load
        /// without symbols.
        /// </summary>
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            assemblyNames.Add("asyncio", "costura.asyncio.dll.compressed");
            symbolNames.Add("asyncio", "costura.asyncio.pdb.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("netmq", "costura.netmq.dll.compressed");
            symbolNames.Add("netmq", "costura.netmq.pdb.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("nlog", "costura.nlog.dll.compressed");
        }

        /// <summary>
        /// Null maps to the empty string, which is also the invariant culture's name, so a missing
        /// culture and a neutral one compare equal.
        /// </summary>
        static string CultureToString(System.Globalization.CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Compares only simple name and culture, ignoring case, so any loaded version or key token
        /// matches; the first match in GetAssemblies order is returned, and null means none is
        /// loaded.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads chunk by chunk until Read returns 0, writing only the bytes actually read each
        /// time.
        /// </summary>
        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int bytesRead;
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Compressed resources are inflated fully into memory and rewound to position 0; the using
        /// blocks dispose the resource and Deflate streams, and the caller owns the returned
        /// MemoryStream. Other names return the raw resource stream, or null when no such resource
        /// exists.
        /// </summary>
        static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullName))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(compressStream, memStream);
                    memStream.Position = 0;
                    return memStream;
                }
            }

            return executingAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the name has no table entry, which callers treat as "not embedded".
        /// </summary>
        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        /// <summary>
        /// Sizes the buffer from stream.Length, which the MemoryStream from LoadStream supports.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];

            stream.Read(buffer, 0, buffer.Length);

            return buffer;
        }

        /// <summary>
        /// Example: a request for "NetMQ, Culture=neutral" gives key "netmq", finds
        /// "costura.netmq.dll.compressed" and its pdb entry, and loads both; a request with culture
        /// "fr" gives "fr.netmq", which has no entry, so null is returned.
        /// </summary>
        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var name = requestedAssemblyName.Name.ToLowerInvariant();

            if ((requestedAssemblyName.CultureInfo != null) && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                name = requestedAssemblyName.CultureInfo.Name + "." + name;
            }

            byte[] assemblyData;

            using (var stream = LoadStream(assemblyNames, name))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(stream);
            }

            // The symbol stream is looked up only after the assembly bytes were found.
            using (var stream = LoadStream(symbolNames, name))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);

                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }
        /// <summary>
        /// Order matters: failure cache, then loaded assemblies, then embedded resources, and only
        /// after caching a miss does a retargetable name get handed to Assembly.Load.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                // A cached name returns null before any lookup, even if a matching assembly has
                // been loaded since.
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var name = new AssemblyName(e.Name);

            var existingAssembly = ReadExistingAssembly(name);

            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);

            if (assembly != null)
            {
                return assembly;
            }

            // The miss is cached before the retargetable load, so a repeat request never reaches
            // that load again.
            lock (nullCacheLock)
            {
                nullCache[e.Name] = true;
            }

            // For retargetable names, the result of Assembly.Load, or its exception, goes straight
            // back to the requesting load.
            if ((name.Flags & AssemblyNameFlags.Retargetable) != 0)
            {
                return Assembly.Load(name);
            }

            return null;
        }
        /// <summary>
        /// 0 until the first Attach call, then 1 for good.
        /// </summary>
        static int isAttached;

        public static void Attach()
        {
            // Interlocked.Exchange sets the flag and returns the old value in one step, so among
            // concurrent or repeated calls only the first subscribes the handler.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
