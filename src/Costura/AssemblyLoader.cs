using Costura;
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
        private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>
        {
            { "kmccc.pro", "costura.kmccc.pro.dll.zip" },
            { "mahapps.metro", "costura.mahapps.metro.dll.zip" },
            { "system.windows.interactivity", "costura.system.windows.interactivity.dll.zip" }
        };

        private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        private static ResolveEventHandler resolveHandler;

        private static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            Assembly[] assemblies = currentDomain.GetAssemblies();
            Assembly[] array = assemblies;
            foreach (Assembly assembly in array)
            {
                AssemblyName name2 = assembly.GetName();
                if (string.Equals(name2.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(name2.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            byte[] array = new byte[81920];
            int count;
            while ((count = source.Read(array, 0, array.Length)) != 0)
            {
                destination.Write(array, 0, count);
            }
        }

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

        private static byte[] ReadStream(Stream stream)
        {
            byte[] array = new byte[stream.Length];
            stream.Read(array, 0, array.Length);
            return array;
        }

        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            string name = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                name = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, name);
            }
            byte[] rawAssembly;
            using (Stream stream = LoadStream(assemblyNames, name))
            {
                if (stream == null)
                {
                    return null;
                }
                rawAssembly = ReadStream(stream);
            }
            using (Stream stream2 = LoadStream(symbolNames, name))
            {
                if (stream2 != null)
                {
                    byte[] rawSymbolStore = ReadStream(stream2);
                    return Assembly.Load(rawAssembly, rawSymbolStore);
                }
            }
            return Assembly.Load(rawAssembly);
        }

        public static Assembly ResolveAssembly(string assemblyName)
        {
            if (nullCache.ContainsKey(assemblyName))
            {
                return null;
            }
            AssemblyName assemblyName2 = new AssemblyName(assemblyName);
            Assembly assembly = ReadExistingAssembly(assemblyName2);
            if (assembly != null)
            {
                return assembly;
            }
            assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, assemblyName2);
            if (assembly == null)
            {
                nullCache.Add(assemblyName, value: true);
                if (assemblyName2.Flags == AssemblyNameFlags.Retargetable)
                {
                    assembly = Assembly.Load(assemblyName2);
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
            AppDomain currentDomain = AppDomain.CurrentDomain;
            if (resolveHandler == null)
            {
                resolveHandler = new ResolveEventHandler(OnAssemblyResolve);
            }
            currentDomain.AssemblyResolve += resolveHandler;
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
