/*
 * Checks Vocom2Registry against the file-backed registry. The preferred device is stored as a
 * serial plus an SSID and key kept only as a pair. Machine values are read with their types and
 * fall back to defaults when malformed. User switches are stored inverted under their Disable
 * names, and the language is written only where its value already exists. Values are set and read
 * through Microsoft.Win32.Registry with full key paths to check what the class reads and writes.
 */
using LorreLor.Data;
using LorreLor.Settings;
using Microsoft.Win32;
using Tests.Common;
using Xunit;

namespace LorreLor.Tests
{
    public class Vocom2RegistryTests
    {
        /// <summary>
        /// Full key paths, as Registry.SetValue and GetValue expect them.
        /// </summary>
        const string Machine = @"HKEY_LOCAL_MACHINE\SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II";
        const string User = @"HKEY_CURRENT_USER\SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II";

        public Vocom2RegistryTests() => TestEnvironment.Init();

        [Fact]
        public void PreferredDeviceIsWrittenAndReadBackAsAPair()
        {
            Assert.True(Vocom2Registry.SetPreferredDevice(7160001, "MY-AP", "secret-key"));
            PreferredDevice stored = Vocom2Registry.PreferredDevice;
            Assert.Equal(7160001, stored.SerialNumber);
            Assert.Equal("MY-AP", stored.Ssid);
            Assert.True(stored.IsProtectedVocomAP);

            // An SSID without a key is not kept.
            Assert.True(Vocom2Registry.SetPreferredDevice(7160002, "MY-AP", " "));
            stored = Vocom2Registry.PreferredDevice;
            Assert.Equal(7160002, stored.SerialNumber);
            Assert.Equal("", stored.Ssid);
            Assert.False(stored.IsProtectedVocomAP);
        }

        [Fact]
        public void MachineSettingsAreReadWithTheirTypesAndDefaults()
        {
            Registry.SetValue(Machine, "Config Dll", "/opt/vocom/config.so");
            // The int 250 is read back as written, while IdleHysteresisTime holds a string that
            // does not parse and so falls back to 5000.
            Registry.SetValue(Machine, "DeviceListUpdateTime", 250);
            Registry.SetValue(Machine, "IdleHysteresisTime", "not a number");
            Registry.SetValue(Machine, "NdisIPv4Disable", 6);
            Assert.Equal("/opt/vocom/config.so", Vocom2Registry.ConfigDll);
            Assert.Equal(250, Vocom2Registry.DeviceListUpdateTime);
            Assert.Equal(5000, Vocom2Registry.IdleHysteresisTime);
            // A stray bit makes the whole value fall back to Light.
            Assert.Equal(NdisIPv4DisableFlags.Light, Vocom2Registry.NdisIPv4Disable);
            // Under the Light fallback Tough is not disabled; the value 2 is accepted and includes
            // Tough.
            Assert.False(Vocom2Registry.IsNdisIPv4Disable(Variant.Tough));
            Registry.SetValue(Machine, "NdisIPv4Disable", 2);
            Assert.True(Vocom2Registry.IsNdisIPv4Disable(Variant.Tough));
        }

        [Fact]
        public void UserSwitchesAreStoredInvertedWhereTheirNamesSay()
        {
            Vocom2Registry.IsPushNotificationEnabled = false;
            // Switching notifications off stores DisablePushNotification as 1, and the property
            // reads the inverse.
            Assert.Equal(1, Registry.GetValue(User, "DisablePushNotification", null));
            Assert.False(Vocom2Registry.IsPushNotificationEnabled);
            Vocom2Registry.IsAutoConnectEnabled = false;
            // IsPreferredDeviceAPProtectionEnabled follows IsAutoConnectEnabled in both
            // directions.
            Assert.False(Vocom2Registry.IsPreferredDeviceAPProtectionEnabled);
            Vocom2Registry.IsAutoConnectEnabled = true;
            Assert.True(Vocom2Registry.IsPreferredDeviceAPProtectionEnabled);
        }

        [Fact]
        public void LanguageIsOnlyUpdatedWhereTheValueExists()
        {
            // The value is deleted first (the ?. skips a missing key), so the setter has nothing
            // to update and the getter returns its default en-US.
            Registry.CurrentUser.OpenSubKey(@"SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II", true)?.DeleteValue("TortaLin Language", false);
            Vocom2Registry.TortaLinLanguage = "de-DE";
            Assert.Equal("en-US", Vocom2Registry.TortaLinLanguage);
            Registry.SetValue(User, "TortaLin Language", "en-US");
            Vocom2Registry.TortaLinLanguage = "de-DE";
            Assert.Equal("de-DE", Vocom2Registry.TortaLinLanguage);
        }
    }
}
