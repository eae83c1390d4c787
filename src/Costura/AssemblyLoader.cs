/*
 * Resolves assemblies that the runtime cannot find on its own, first from assemblies already
 * loaded in the current domain and then from copies embedded as manifest resources in the
 * executing assembly. Attach runs when the module loads and hooks OnAssemblyResolve onto
 * AppDomain.AssemblyResolve, which passes the requested display name to ResolveAssembly. Embedded
 * copies are found through a lowercased simple name mapped to a resource name, and resources
 * ending in ".zip" are inflated into memory before loading. Names that resolve to nothing are
 * remembered in nullCache, so repeated requests return null without another search.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Keys are the display names exactly as passed to ResolveAssembly, compared with the
        /// default case-sensitive comparer; only the key's presence is checked, so the bool value
        /// carries nothing.
        /// </summary>
        private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Keys must be lowercase because ReadFromEmbeddedResources lowercases the requested name
        /// before lookup; a ".zip" suffix on the value makes LoadStream decompress it.
        /// </summary>
        private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>
        {
            { "kmccc.pro", "costura.kmccc.pro.dll.zip" },
            { "mahapps.metro", "costura.mahapps.metro.dll.zip" },
            { "system.windows.interactivity", "costura.system.windows.interactivity.dll.zip" }
        };

        /// <summary>
        /// Uses the same lowercased keys as assemblyNames; when a key is present, its symbol bytes
        /// are loaded together with the assembly.
        /// </summary>
        private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Kept in a field so Attach subscribes the same delegate instance each time.
        /// </summary>
        private static ResolveEventHandler resolveHandler;

        /// <summary>
        /// Maps a null culture to the same value as a culture whose Name is empty, so both compare
        /// equal in ReadExistingAssembly.
        /// </summary>
        private static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Matches on simple name and culture only, ignoring case, version and public key token, so
        /// any loaded version satisfies the request; the first match in GetAssemblies order wins,
        /// and null means none.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                AssemblyName loadedName = assembly.GetName();
                if (string.Equals(loadedName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(loadedName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }

        /// <summary>
        /// Reuses one buffer until Read returns 0, the end of the source.
        /// </summary>
        private static void CopyTo(Stream source, Stream destination)
        {
            byte[] buffer = new byte[81920];
            int count;
            while ((count = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, count);
            }
        }

        /// <summary>
        /// For ".zip" names, fully inflates the raw deflate data into a MemoryStream and disposes
        /// the resource and deflate streams; other names return the resource stream as is. In both
        /// cases the caller owns and disposes the result.
        /// </summary>
        private static Stream LoadStream(string fullname)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            if (fullname.EndsWith(".zip"))
            {
                using (Stream stream = executingAssembly.GetManifestResourceStream(fullname))
                {
                    using (DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
                    {
                        MemoryStream memoryStream = new MemoryStream();
                        CopyTo(deflateStream, memoryStream);
                        // CopyTo leaves the position at the end, and ReadStream reads from the
                        // current position, so the stream must be rewound.
                        memoryStream.Position = 0L;
                        return memoryStream;
                    }
                }
            }
            return executingAssembly.GetManifestResourceStream(fullname);
        }

        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string value;
            if (resourceNames.TryGetValue(name, out value))
            {
                return LoadStream(value);
            }
            return null;
        }

        /// <summary>
        /// Sizes the array from stream.Length, so the stream must be seekable, like the
        /// MemoryStream or resource stream LoadStream returns.
        /// </summary>
        private static byte[] ReadStream(Stream stream)
        {
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Builds the lookup key from the request, for example "MahApps.Metro, Culture=fr" becomes
        /// "fr.mahapps.metro", and returns null when no assembly resource maps to that key.
        /// </summary>
        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            string name = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                name = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, name);
            }
            byte[] rawAssembly;
            // A null stream is allowed in a using statement; the check inside returns before any
            // read.
            using (Stream stream = LoadStream(assemblyNames, name))
            {
                if (stream == null)
                {
                    return null;
                }
                rawAssembly = ReadStream(stream);
            }
            using (Stream symbolStream = LoadStream(symbolNames, name))
            {
                if (symbolStream != null)
                {
                    byte[] rawSymbolStore = ReadStream(symbolStream);
                    return Assembly.Load(rawAssembly, rawSymbolStore);
                }
            }
            return Assembly.Load(rawAssembly);
        }

        /// <summary>
        /// Checks nullCache, then already-loaded assemblies, then embedded resources. A miss is
        /// recorded before the fallback, and only a name whose Flags equal Retargetable is then
        /// handed to Assembly.Load.
        /// </summary>
        public static Assembly ResolveAssembly(string assemblyName)
        {
            if (nullCache.ContainsKey(assemblyName))
            {
                return null;
            }
            AssemblyName requestedName = new AssemblyName(assemblyName);
            Assembly assembly = ReadExistingAssembly(requestedName);
            if (assembly != null)
            {
                return assembly;
            }
            assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedName);
            if (assembly == null)
            {
                // Add cannot hit a duplicate key here, because a name already in the cache
                // returned at the top.
                nullCache.Add(assemblyName, true);
                if (requestedName.Flags == AssemblyNameFlags.Retargetable)
                {
                    assembly = Assembly.Load(requestedName);
                }
            }
            return assembly;
        }

        private static Assembly OnAssemblyResolve(object s, ResolveEventArgs e)
        {
            return ResolveAssembly(e.Name);
        }

        /// <summary>
        /// Runs when the exe's module loads, before App's static LauncherCore field needs KMCCC.Pro.
        /// </summary>
        [ModuleInitializer]
        public static void Attach()
        {
            if (resolveHandler == null)
            {
                resolveHandler = new ResolveEventHandler(OnAssemblyResolve);
            }
            AppDomain.CurrentDomain.AssemblyResolve += resolveHandler;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here since net48 lacks it; the compiler runs the marked method when the module loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
