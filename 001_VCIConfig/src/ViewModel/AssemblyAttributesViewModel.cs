using lre = VCIConfig.LangResources.Resources;
using System;
using System.Reflection;
using System.Runtime.Versioning;
using LorreLor;
using LorreLor.Settings;

namespace VCIConfig.ViewModel
{
    public class AssemblyAttributesViewModel
    {
        public const string UNKNOWN_VERSION = "unknown";

        public string AssemblyVersion { get; }
        public string AssemblyCopyright { get; }
        public string AssemblyCopyrightYear { get; }
        public string InstallerVersion { get; }
        public string TargetFramework { get; }

        public AssemblyAttributesViewModel()
        {
            object[] attributes;

            attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightYearAttribute), false);
            if (attributes != null)
            {
                AssemblyCopyrightYear = ((AssemblyCopyrightYearAttribute)attributes[0]).CopyrightYear;
            }
            attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
            if (attributes != null)
            {
                AssemblyVersion = ((AssemblyFileVersionAttribute)attributes[0]).Version;
            }
            AssemblyCopyright = string.Format(lre.Copyright, AssemblyCopyrightYear);

            attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(TargetFrameworkAttribute), false);
            if (attributes != null)
            {
                TargetFramework = ((TargetFrameworkAttribute)attributes[0]).FrameworkDisplayName;
            }

            InstallerVersion = GetInstallerVersion();
        }

        /// <summary>
        /// Static, so it can be called without building the view model. A null InstallVersion
        /// becomes UNKNOWN_VERSION.
        /// </summary>
        public static string GetInstallerVersion()
        {
            return Vocom2Registry.InstallVersion ?? UNKNOWN_VERSION;
        }
    }
}
