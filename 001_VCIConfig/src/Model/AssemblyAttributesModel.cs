using Microsoft.Win32;
using System;
using System.Reflection;
using System.Runtime.Versioning;
using VCIConfig.LangResources;

namespace VCIConfig.Model
{
    public class AssemblyAttributesModel
    {
        public string AssemblyVersion { get; private set; }
        public string AssemblyCopyright { get; private set; }
        public string InstallerVersion { get; private set; }
        public string TargetFramework { get; private set; }

        public AssemblyAttributesModel()
        {
            var copyrightAttribute = (AssemblyCopyrightAttribute[])Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (copyrightAttribute != null)
            {
                this.AssemblyCopyright = copyrightAttribute[0].Copyright;
            }
            var versionAttributes = (AssemblyFileVersionAttribute[])Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
            if (versionAttributes != null)
            {
                this.AssemblyVersion = versionAttributes[0].Version;
            }

            AssemblyCopyright = Resources.Copyright;
            var frameworkAttributes = (TargetFrameworkAttribute[])Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(TargetFrameworkAttribute), false);
            if (frameworkAttributes != null)
            {
                this.TargetFramework = frameworkAttributes[0].FrameworkDisplayName;
            }

            String installerVersion = GetInstallerVersion();

            this.InstallerVersion = installerVersion == null ? "unknown" : installerVersion;
        }

        /// <summary>
        /// Determine the install version of the installer
        /// </summary>
        private string GetInstallerVersion()
        {
            RegistryKey key = Registry.LocalMachine;
            // On a 64-bit system the path under Wow6432Node is opened, which is where the 32-bit
            // registry view keeps its entries.
            String key_name = Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\TALRIRIX TORBERA GmbH\VOCOM II" : @"SOFTWARE\TALRIRIX TORBERA GmbH\VOCOM II";
            RegistryKey key_value = key.OpenSubKey(key_name);
            String value = key_value != null ? (String)key_value.GetValue("Install Version") : "0.0.0.0";
            key_value?.Close();
            return (value);
        }
    }
}
