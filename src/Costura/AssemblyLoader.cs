/*
 * Resolves assembly-load requests for the current AppDomain. It first reuses an already loaded
 * assembly with the same simple name and culture, then tries manifest resources of the executing
 * assembly, inflating any resource whose name ends in ".compressed". The static constructor fills
 * two maps, one for assembly images and one for symbol files, both keyed by lowercase names.
 * Attach hooks ResolveAssembly to AssemblyResolve at most once. Requested names that match no
 * resource go into a lock-guarded cache, so later requests for them return null without searching
 * again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache alone, because resolve events can arrive on several threads at once;
        /// the two name maps are written only in the static constructor.
        /// </summary>
        static object nullCacheLock = new object();

        /// <summary>
        /// Keyed by the full requested name exactly as it arrives in ResolveEventArgs.Name; only
        /// the presence of a key is checked, and the stored value is always true.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Maps a key built by GetAssemblyResourceName, such as "newtonsoft.json", to the name of
        /// the resource holding that assembly's image.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();

        /// <summary>
        /// Uses the same keys as assemblyNames; a key missing here just means that assembly loads
        /// without symbol data.
        /// </summary>
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Is 0 until the first Attach call sets it to 1; Interlocked.Exchange makes sure only one
        /// caller, even among concurrent ones, gets past the check.
        /// </summary>
        static int isAttached;

        /// <summary>
        /// Maps a null culture to the empty string, so a neutral name compares equal whether its
        /// CultureInfo is null or the invariant culture, whose Name is empty.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return string.Empty;
            }
            return culture.Name;
        }

        /// <summary>
        /// Scans the loaded assemblies linearly and matches on simple name and culture name, both
        /// case-insensitive; version and public key token are ignored, so any loaded version
        /// satisfies the request.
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
        /// Example: "Foo.Resources" with culture "de-DE" gives "de-de.foo.resources", while a
        /// neutral "Foo" gives "foo".
        /// </summary>
        static string GetAssemblyResourceName(AssemblyName requestedAssemblyName)
        {
            var resourceName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                resourceName = (CultureToString(requestedAssemblyName.CultureInfo) + "." + resourceName).ToLowerInvariant();
            }
            return resourceName;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            int bytesRead;
            var buffer = new byte[81920];
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, bytesRead);
            }
        }

        static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            // Inflates the whole resource into a memory stream and rewinds it to 0, so callers can
            // read Length and start from the beginning; the resource and deflate streams are
            // disposed here, and the memory stream belongs to the caller.
            if (fullName.EndsWith(".compressed"))
            {
                using var resource = executingAssembly.GetManifestResourceStream(fullName);
                using var deflateStream = new DeflateStream(resource, CompressionMode.Decompress);
                var memStream = new MemoryStream();
                CopyTo(deflateStream, memStream);
                memStream.Position = 0;

                return memStream;
            }

            return executingAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the key is not in the given map; ReadFromEmbeddedResources takes that
        /// to mean the assembly is not embedded.
        /// </summary>
        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            if (resourceNames.TryGetValue(name, out var resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            // Sizes the buffer from Length, so the stream must be seekable; the memory streams
            // built by LoadStream are.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        /// Reads the assembly image and disposes its stream before looking up symbols under the
        /// same key in the second map; when symbols exist, they are passed to Assembly.Load
        /// together with the image.
        /// </summary>
        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var requestedResourceName = GetAssemblyResourceName(requestedAssemblyName);

            byte[] assemblyData;
            using (var assemblyStream = LoadStream(assemblyNames, requestedResourceName))
            {
                if (assemblyStream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(assemblyStream);
            }

            using (var symbolsStream = LoadStream(symbolNames, requestedResourceName))
            {
                if (symbolsStream != null)
                {
                    var symbolsData = ReadStream(symbolsStream);
                    return Assembly.Load(assemblyData, symbolsData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Checks three sources in order: the miss cache, the already loaded assemblies, then the
        /// embedded resources. A null return lets the runtime carry on with its usual failure
        /// handling.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            var name = e.Name;
            var requestedAssemblyName = new AssemblyName(name);

            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(name))
                {
                    return null;
                }
            }

            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);

            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);

            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[name] = true;
                }

                // Is reached only on the first miss for a name; the name is already cached by
                // then, so a repeated request for the same retargetable name returns null early
                // and never gets here again.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    return Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Keys must be lowercase, because GetAssemblyResourceName lowercases every request before
        /// the lookup; "newtonsoft.json" has no symbol entry, so it loads with the image alone.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
        }

        /// <summary>
        /// With subscribe false, the call still marks the loader as attached, so a later call with
        /// true will not subscribe.
        /// </summary>
        public static void Attach(bool subscribe)
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            if (subscribe)
            {
                // ModuleInitializer.Initialize calls Attach from the module initializer, so no caller needs to attach to the current domain by hand.
                var currentDomain = AppDomain.CurrentDomain;
                currentDomain.AssemblyResolve += ResolveAssembly;
            }
        }
    }
}
