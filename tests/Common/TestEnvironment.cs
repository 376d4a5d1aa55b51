using System;
using System.IO;
using Microsoft.Win32;

namespace Tests.Common
{
    /// <summary>
    /// Points Mono's file-backed registry at a folder of this test run before anything reads it.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "vocom-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
        }

        public static void Init() { }

        /// <summary>
        /// Registers the stand-ins of the adapter's native libraries (stubs/native/bin, built by
        /// stubs/native/build.sh) as "Config Dll" / "Locate Dll" and gives them a new device list
        /// with these lines ("serial;name;variant;connection"); returns the list's path. The
        /// adapters' state starts afresh beside it.
        /// </summary>
        public static string UseAdapterStandIn(params string[] devices)
        {
            string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "stubs", "native", "bin"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II"))
            {
                key.SetValue("Config Dll", Path.Combine(bin, "libadapterconfig.so"));
                key.SetValue("Locate Dll", Path.Combine(bin, "libadapterlocate.so"));
            }
            string file = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, devices);
            Environment.SetEnvironmentVariable("VOCOM_STUB_DEVICES", file);
            return file;
        }
    }
}
