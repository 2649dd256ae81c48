/*
 * Resolves assemblies the runtime cannot find by serving them from resources embedded in the
 * executing assembly. Attach subscribes ResolveAssembly to the current AppDomain's AssemblyResolve
 * event, and does so at most once. On each request the resolver first checks a cache of names that
 * failed before. It then reuses an already loaded assembly with the same simple name and culture.
 * Only after that does it look the name up in the static tables filled by the static constructor,
 * inflating ".compressed" resources with Deflate and loading symbols too when a symbol resource is
 * listed.
 */
namespace Costura
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Threading;

    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because AssemblyResolve can be raised on several threads at once; no
        /// other field is accessed under this lock.
        /// </summary>
        static readonly object nullCacheLock;
        /// <summary>
        /// Holds full requested names (e.Name) that no embedded resource satisfied; only the keys
        /// are consulted, and every stored value is true.
        /// </summary>
        static readonly Dictionary<string, bool> nullCache;
        /// <summary>
        /// Maps a lowercased simple name, prefixed with the culture name and a dot for satellite
        /// assemblies, to the manifest resource that holds the assembly image.
        /// </summary>
        static readonly Dictionary<string, string> assemblyNames;
        /// <summary>
        /// Uses the same keys as assemblyNames but points at symbol resources; a key missing here
        /// just means the assembly loads without symbols.
        /// </summary>
        static readonly Dictionary<string, string> symbolNames;
        /// <summary>
        /// Stays 0 until Attach runs and then becomes 1; it is an int so that Interlocked.Exchange
        /// can swap it atomically.
        /// </summary>
        static int isAttached;

        /// <summary>
        /// A null culture maps to the empty string, so a name with no culture compares equal to one
        /// with the invariant culture, whose Name is also empty.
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
        /// Linear scan of the loaded assemblies that ignores version and public key token, so any
        /// loaded assembly matching the simple name and culture (case-insensitive) is returned;
        /// returns null if none matches.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies in 81920-byte chunks until Read returns 0 at end of stream; a short read just
        /// writes fewer bytes on that pass.
        /// </summary>
        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// A ".compressed" resource is inflated fully into a MemoryStream, which gives ReadStream
        /// the seekable Length that a DeflateStream lacks; any other resource stream is returned as
        /// is, and the caller disposes whatever comes back.
        /// </summary>
        static Stream LoadStream(string fullname)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            if (fullname.EndsWith(".compressed"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullname))
                using (var compressStream = new DeflateStream(stream,CompressionMode.Decompress))
                {
                    // Not wrapped in using: it must outlive the disposed resource and Deflate
                    // streams because it is the return value.
                    var memStream = new MemoryStream();
                    CopyTo(compressStream, memStream);
                    // Rewinds so that the caller reads from the first decompressed byte.
                    memStream.Position = 0;
                    return memStream;
                }
            }
            return executingAssembly.GetManifestResourceStream(fullname);
        }

        /// <summary>
        /// Returns null when the table has no entry for the key, which callers treat as "not
        /// embedded".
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
        /// Sizes the buffer from stream.Length and fills it with a single Read call.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        /// Builds the lookup key, e.g. "Foo.Bar, Culture=de" gives "de.foo.bar" and a neutral
        /// "Foo.Bar" gives "foo.bar"; only the simple name is lowercased, not the culture prefix.
        /// </summary>
        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                // No embedded image, so it returns null, which lets ResolveAssembly cache the
                // miss.
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }
            // The assembly bytes are read first; the symbol lookup that follows is optional.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    // The two-array overload loads the image together with its symbol data.
                    return Assembly.Load(assemblyData, symbolData);
                }
            }
            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Handler for AssemblyResolve that tries the failure cache, then loaded assemblies, then
        /// embedded resources; returning null lets the runtime report the load failure.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // The lock covers only the cache check, not the resolution that follows.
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
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // Records the miss under the full requested name, so a repeat request with
                    // that exact name skips all lookups.
                    nullCache[e.Name] = true;
                }
                // Because this is an equality test, the branch runs only when Retargetable is the
                // sole flag set; the runtime is then asked to load the name itself.
                if (requestedAssemblyName.Flags == AssemblyNameFlags.Retargetable)
                {
                    // This is needed to load retargetable assemblies  
                    return Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Fills the tables once before first use, with lowercase keys to match the key built in
        /// ReadFromEmbeddedResources; Dictionary.Add throws on a duplicate key, which would make
        /// this type initializer fail.
        /// </summary>
        static AssemblyLoader()
        {
            nullCacheLock = new object();
            nullCache = new Dictionary<string, bool>();
            assemblyNames = new Dictionary<string, string>();
            symbolNames = new Dictionary<string, string>();
            isAttached = 0;

            assemblyNames.Add("loggingservice", "costura.loggingservice.dll.compressed");
            symbolNames.Add("loggingservice", "costura.loggingservice.pdb.compressed");
            assemblyNames.Add("materialdesigncolors", "costura.materialdesigncolors.dll.compressed");
            symbolNames.Add("materialdesigncolors", "costura.materialdesigncolors.pdb.compressed");
            assemblyNames.Add("materialdesignthemes.wpf", "costura.materialdesignthemes.wpf.dll.compressed");
            symbolNames.Add("materialdesignthemes.wpf", "costura.materialdesignthemes.wpf.pdb.compressed");
            assemblyNames.Add("microsoft.practices.servicelocation", "costura.microsoft.practices.servicelocation.dll.compressed");
            symbolNames.Add("microsoft.practices.servicelocation", "costura.microsoft.practices.servicelocation.pdb.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("prism", "costura.prism.dll.compressed");
            assemblyNames.Add("prism.mef.wpf", "costura.prism.mef.wpf.dll.compressed");
            assemblyNames.Add("prism.wpf", "costura.prism.wpf.dll.compressed");
            assemblyNames.Add("system.windows.interactivity", "costura.system.windows.interactivity.dll.compressed");
            assemblyNames.Add("seltatra.business", "costura.seltatra.business.dll.compressed");
            symbolNames.Add("seltatra.business", "costura.seltatra.business.pdb.compressed");
            assemblyNames.Add("seltatra.infrastructure", "costura.seltatra.infrastructure.dll.compressed");
            symbolNames.Add("seltatra.infrastructure", "costura.seltatra.infrastructure.pdb.compressed");
        }

        /// <summary>
        /// Attach the assembly-loading event handler. Only needed by the entry assembly
        /// for correct operation.
        /// </summary>
        public static void Attach()
        {
            // Exchange returns the previous value, so every call after the first sees 1 and
            // returns, and the handler is subscribed once even with concurrent callers.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
