using System;
using LorreLor.Settings;

namespace VocomDevices.LocateDllApi.Constants
{
    public static class VocomFirmwareDefines
    {
        /// <summary>
        /// A secure firmware carries this marker as a version suffix after '-' or '_', for example
        /// "2.5.0-S"; the regular one has none ("2.5.0"). The registry's version comparisons drop
        /// such suffixes, so both compare as the same release.
        /// </summary>
        public const string SecureFirmwareMarker = "S";

        private static readonly char[] VersionSuffixSeparator = new char[] { '-', '_' };

        public static bool IsSecureFirmwareVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version)) return false;
            string[] parts = version.Trim().Split(VersionSuffixSeparator);
            for (int i = 1; i < parts.Length; i++)
            {
                if (string.Equals(parts[i], SecureFirmwareMarker, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the VERSION_INFO of an update package (see FirmwareVersionInfo). Returns the
        /// application firmware version, the package version the device reports after the update;
        /// bootVersion gets the boot firmware version. A missing or unreadable package, or one
        /// without both entries, gives empty strings and isSecure false.
        /// </summary>
        public static string ExtractUpdatePackageVersion(string path, out string bootVersion, out bool isSecure)
        {
            bootVersion = string.Empty;
            isSecure = false;
            try
            {
                FirmwareVersionInfo info = FirmwareVersionInfo.ExtractFirmwareVersionInfoFromZip(path);
                bootVersion = info.BootFirmwareVersion;
                isSecure = IsSecureFirmwareVersion(info.AppFirmwareVersion);
                return info.AppFirmwareVersion;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A firmware of another major release than the one installed with this suite
        /// (Vocom2Registry.FirmwareVersion) runs on another platform: the configuration on the
        /// device does not fit it and must be reset. Unparsable versions count as compatible.
        /// </summary>
        public static bool IsIncompatibleFirmwareVersion(string version)
        {
            Version package = ParseVersion(version);
            Version installed = ParseVersion(Vocom2Registry.FirmwareVersion);
            return package != null && installed != null && package.Major != installed.Major;
        }

        private static Version ParseVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version)) return null;
            return Version.TryParse(version.Trim().Split(VersionSuffixSeparator)[0], out Version parsed) ? parsed : null;
        }
    }
}
