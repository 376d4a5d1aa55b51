/*
 * Resolves assemblies the runtime cannot find by loading a DLL of the same name from the folder
 * one level above the entry assembly's directory. A file is loaded only when its name, its public
 * key token and its version satisfy the request, as judged by CompareAssembly. Any failure returns
 * null, which tells the runtime that this handler found nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VCIConfig
{
    internal static class AssemblyRedirector
    {
        /// <summary>
        /// Computed once, on first use, from the entry assembly's location.
        /// </summary>
        private static string AssemblyDir { get; } = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        public static Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                AssemblyName ass2load = new AssemblyName(args.Name);
                string assemblyName = Path.Combine(AssemblyDir, "..", ass2load.Name + ".dll");
                return TryLoadAssembly(assemblyName, ass2load);
            }
            catch (Exception)
            {
            }
            return null;
        }
        public static Assembly TryLoadAssembly(string loadAssemblyFile, AssemblyName requestedAssemblyName)
        {
            try
            {
                if (File.Exists(loadAssemblyFile))
                {
                    AssemblyName foundName = AssemblyName.GetAssemblyName(loadAssemblyFile);
                    // Only non-negative results load the file, so a file with the same or a newer
                    // version is accepted and an older one is rejected.
                    if (CompareAssembly(requestedAssemblyName, foundName) >= 0)
                        return Assembly.LoadFile(loadAssemblyFile);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static int CompareAssembly(AssemblyName req, AssemblyName load)
        {
            if (ReferenceEquals(req, load) || Equals(req, load))
                return 0;

            if (string.IsNullOrWhiteSpace(req?.Name))
                return -3;

            if (req.Name != load?.Name)
                return -2;

            var reqPublicKeyToken = req.GetPublicKeyToken();
            var loadPublicKeyToken = load.GetPublicKeyToken();

            // The token is compared only when the request carries one, so a request without a
            // token accepts any token.
            if (reqPublicKeyToken.Length > 0 && !reqPublicKeyToken.SequenceEqual(loadPublicKeyToken))
                return -2;

            // A request without a version accepts any file, and a versioned file then rates as 1.
            if (req.Version == null)
                return load.Version == null ? 0 : 1;
            else
                return load.Version == null ? -2 : load.Version.CompareTo(req.Version);
        }
    }
}
