/*
 * Resolves assemblies the runtime cannot find by loading them from resources embedded in this
 * assembly. Attach hooks ResolveAssembly into the current AppDomain once. Each resolve request
 * first checks a cache of names that already failed, then any loaded assembly with the same name
 * and culture, then the resource tables filled by the static constructor. Resources ending in
 * .compressed are inflated with Deflate into memory, and a listed .pdb resource is loaded
 * alongside its assembly. Names that resolve nowhere are remembered, so later requests for them
 * return null at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because AssemblyResolve can fire on several threads; the two name
        /// tables are written only in the static constructor.
        /// </summary>
        static object nullCacheLock;
        /// <summary>
        /// Holds the full requested names that failed to resolve; only the keys matter, and the
        /// stored values are always true.
        /// </summary>
        static Dictionary<string, bool> nullCache;
        /// <summary>
        /// Maps a lowercased simple name to the manifest resource holding that assembly. Satellite
        /// assemblies get the culture name as a prefix.
        /// </summary>
        static Dictionary<string, string> assemblyNames;
        /// <summary>
        /// Uses the same keys as assemblyNames, but has entries only for the three assemblies that
        /// ship with symbols.
        /// </summary>
        static Dictionary<string, string> symbolNames;
        /// <summary>
        /// Is 0 until Attach runs and 1 afterwards; it is an int so that Interlocked can swap it.
        /// </summary>
        static int isAttached;

        static AssemblyLoader()
        {
            nullCacheLock = new object();
            nullCache = new Dictionary<string, bool>();
            assemblyNames = new Dictionary<string, string>();
            symbolNames = new Dictionary<string, string>();
            
            assemblyNames.Add("ca-ES.handycontrol.resources", "costura.ca-ES.handycontrol.resources.dll.compressed");
            assemblyNames.Add("calcbinding", "costura.calcbinding.dll.compressed");
            assemblyNames.Add("caliburn.micro", "costura.caliburn.micro.dll.compressed");
            assemblyNames.Add("caliburn.micro.platform", "costura.caliburn.micro.platform.dll.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("dynamicexpresso.core", "costura.dynamicexpresso.core.dll.compressed");
            assemblyNames.Add("en.handycontrol.resources", "costura.en.handycontrol.resources.dll.compressed");
            assemblyNames.Add("fa.handycontrol.resources", "costura.fa.handycontrol.resources.dll.compressed");
            assemblyNames.Add("fr.handycontrol.resources", "costura.fr.handycontrol.resources.dll.compressed");
            assemblyNames.Add("handycontrol", "costura.handycontrol.dll.compressed");
            assemblyNames.Add("httpclientadapter", "costura.httpclientadapter.dll.compressed");
            assemblyNames.Add("ko-KR.handycontrol.resources", "costura.ko-KR.handycontrol.resources.dll.compressed");
            assemblyNames.Add("microsoft.expression.interactions", "costura.microsoft.expression.interactions.dll.compressed");
            assemblyNames.Add("pl.handycontrol.resources", "costura.pl.handycontrol.resources.dll.compressed");
            assemblyNames.Add("pt-BR.handycontrol.resources", "costura.pt-BR.handycontrol.resources.dll.compressed");
            assemblyNames.Add("ru.handycontrol.resources", "costura.ru.handycontrol.resources.dll.compressed");
            assemblyNames.Add("system.windows.interactivity", "costura.system.windows.interactivity.dll.compressed");
            assemblyNames.Add("tr.handycontrol.resources", "costura.tr.handycontrol.resources.dll.compressed");
            assemblyNames.Add("uicoreframework", "costura.uicoreframework.dll.compressed");
            symbolNames.Add("uicoreframework", "costura.uicoreframework.pdb.compressed");
            assemblyNames.Add("wpflocalizeextension", "costura.wpflocalizeextension.dll.compressed");
            symbolNames.Add("wpflocalizeextension", "costura.wpflocalizeextension.pdb.compressed");
            assemblyNames.Add("xamlmarkupextensions", "costura.xamlmarkupextensions.dll.compressed");
            symbolNames.Add("xamlmarkupextensions", "costura.xamlmarkupextensions.pdb.compressed");
        }

        public static void Attach()
        {
            // Swapping in 1 atomically means only the first caller subscribes; repeat or
            // concurrent calls see 1 and return, so the handler is never added twice.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>
        /// Maps a null culture to an empty string so it compares equal to a neutral culture, whose
        /// Name is also empty.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var loadedAssembly in loadedAssemblies)
            {
                var assemblyName = loadedAssembly.GetName();
                // Matches on simple name and culture only, both case-insensitively, so any loaded
                // version satisfies the request.
                if (String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return loadedAssembly;
                }
            }

            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            // Copies in 81920-byte chunks until Read returns 0 at the end of the stream.
            byte[] buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        static Stream LoadStream(string fullName)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();
            
            // A compressed resource is inflated fully into a MemoryStream, which outlives the
            // using block and is rewound to position 0 so callers read from the start. Any other
            // name returns the raw resource stream.
            if (fullName.EndsWith(".compressed"))
            {
                using (var compressedStream = thisAssembly.GetManifestResourceStream(fullName))
                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(deflateStream, memStream);
                    memStream.Position = 0;
                    return memStream;
                }
            }

            return thisAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the name has no entry, which callers treat as not embedded.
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

        static byte[] ReadStream(Stream stream)
        {
            // Sizes the buffer from Length and fills it with a single Read, so the stream must
            // report its length.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            // Builds the lookup key. For example, HandyControl.resources with culture ko-KR
            // becomes ko-KR.handycontrol.resources. Only the simple name is lowercased, which
            // matches the casing of the table keys.
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(stream);
            }

            // Symbols are optional: with a pdb entry both byte arrays go to Assembly.Load,
            // otherwise the assembly loads alone.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // A name that failed before returns null at once, without being parsed or searched
            // again.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var requestedAssemblyName = new AssemblyName(e.Name);

            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            // A failure is cached under the full requested name. A retargetable reference is then
            // passed to Assembly.Load by name and that result is returned, while the cache entry
            // stays in place.
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }
    }
}
