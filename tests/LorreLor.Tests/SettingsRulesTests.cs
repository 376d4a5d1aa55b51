/*
 * Checks the rules that decide what an adapter supports and what may be stored. These are the
 * variant from a part number or serial prefix, whether an individual key applies, and the
 * inclusive bounds of text lengths and numbers. They also cover which values survive a WiFi save,
 * when the WLAN setup must be adjusted, and how the stored preferred device reacts to a new
 * serial. The registry tests write to the file-backed registry prepared by TestEnvironment, which
 * stays in place for the whole run.
 */
using LorreLor.Data;
using LorreLor.Settings;
using Tests.Common;
using Xunit;

namespace LorreLor.Tests
{
    public class SettingsRulesTests
    {
        /// <summary>
        /// Calling Init runs TestEnvironment's static constructor, which must set
        /// MONO_REGISTRY_PATH before anything touches the registry.
        /// </summary>
        public SettingsRulesTests() => TestEnvironment.Init();

        [Fact]
        public void VariantIsTakenFromPartOrSerialNumberPrefix()
        {
            // Part numbers are matched by prefix, so the DoIP dongle constant followed by a suffix
            // still gives DoIP.
            Assert.Equal(Variant.DoIP, Vocom2Helper.GetVariantBySN(Vocom2Static.IR_Dongle_DoIP + "-0001"));
            // The int and string overloads agree on prefixes: 71xxxxx gives Tough, 72xxxxx gives
            // Light and 73xxxxx gives Dongle.
            Assert.Equal(Variant.Tough, Vocom2Helper.GetVariantBySN(7123456));
            Assert.Equal(Variant.Light, Vocom2Helper.GetVariantBySN("7212345"));
            Assert.Equal(Variant.Dongle, Vocom2Helper.GetVariantBySN(7312345));
            // A serial number needs the length of the TPM serial numbers.
            Assert.Equal(Variant.Unknown, Vocom2Helper.GetVariantBySN(71234567));
            // A blank string gives Unknown rather than an exception.
            Assert.Equal(Variant.Unknown, Vocom2Helper.GetVariantBySN(" "));
        }

        [Fact]
        public void IndividualKeyStartsAtTheFirstTpmSerialOfEachVariant()
        {
            // Boundaries are checked one below and at the first individual-key serial: 7159999
            // false and 7160000 true, then 7319999 false and 7320000 true.
            Assert.False(Vocom2Helper.HasIndividualPsk(7159999));
            Assert.True(Vocom2Helper.HasIndividualPsk(7160000));
            Assert.False(Vocom2Helper.HasIndividualPsk(7319999));
            Assert.True(Vocom2Helper.HasIndividualPsk(7320000));
            // The light variant has no access point, so neither key nor WLAN interface.
            Assert.False(Vocom2Helper.HasIndividualPsk(7299999));
            Assert.False(Vocom2Helper.HasWlanInterface(Vocom2Helper.GetVariantBySN(7299999)));
            Assert.True(Vocom2Helper.HasWlanInterface(Vocom2Helper.GetVariantBySN(7320000)));
        }

        [Fact]
        public void LimitsBoundTextLengthsAndNumbersInclusively()
        {
            // Device names are capped at 16 characters; MaxLength is compared after an int cast.
            Assert.Equal(16, (int)Vocom2Limits.DeviceName.MaxLength);
            // WlanAPPSK accepts 5 to 63 characters with both ends inclusive, so 4 and 64 fail.
            Assert.False(Vocom2Limits.InRange(Vocom2Limits.WlanAPPSK, "1234"));
            Assert.True(Vocom2Limits.InRange(Vocom2Limits.WlanAPPSK, "12345"));
            Assert.True(Vocom2Limits.InRange(Vocom2Limits.WlanAPPSK, new string('k', 63)));
            Assert.False(Vocom2Limits.InRange(Vocom2Limits.WlanAPPSK, new string('k', 64)));
            // A null string counts as out of range rather than raising an error.
            Assert.False(Vocom2Limits.InRange(Vocom2Limits.WlanInfraUserPassword, (string)null));
            // Zero clients means unlimited and is chosen apart from the number.
            Assert.False(Vocom2Limits.InRange(Vocom2Limits.WlanAPMaxClients, (byte)0));
            Assert.True(Vocom2Limits.InRange(Vocom2Limits.WlanAPMaxClients, (byte)1));
            // The default roaming threshold lies inside its own range, while -1 and 101 fall
            // outside it.
            Assert.True(Vocom2Limits.InRange(Vocom2Limits.WlanInfraRoamingThreshold, Vocom2Static.DefaultWlanInfraRoamingThreshold));
            Assert.False(Vocom2Limits.InRange(Vocom2Limits.WlanInfraRoamingThreshold, 101));
            Assert.False(Vocom2Limits.InRange(Vocom2Limits.WlanInfraRoamingThreshold, -1));
        }

        [Fact]
        public void SavingWifiKeepsTheNameReadFromTheAdapter()
        {
            var edited = new DeviceConfig1 { DeviceName = "old", DeviceId = "1", WlanAPSSID = "NEW-AP", WlanAPMaxClients = 3 };
            var read = new DeviceConfig1 { DeviceName = "renamed", DeviceId = "2", WlanAPSSID = "OLD-AP", WlanAPMaxClients = 0 };
            // The read config supplies DeviceName and DeviceId, while the WiFi fields WlanAPSSID
            // and WlanAPMaxClients keep the edited values.
            Vocom2ConfigDefaults.PreserveNonWiFiValues(edited, read);
            Assert.Equal("renamed", edited.DeviceName);
            Assert.Equal("2", edited.DeviceId);
            Assert.Equal("NEW-AP", edited.WlanAPSSID);
            Assert.Equal(3, edited.WlanAPMaxClients);
        }

        [Fact]
        public void RedAdjustmentLooksAtTheEncryptionOfTheModeInUse()
        {
            var config = new DeviceConfig { WlanType = WlanType.Infrastructure, WlanInfraEncryption = WlanEncryption.WpaWpa2, WlanAPEncryption = WlanEncryption.Wpa2 };
            // With the first argument false, nothing is required. Otherwise only the active mode's
            // encryption counts: Infrastructure with WpaWpa2 requires adjustment, WiFiDirect with
            // Wpa2 does not, WiFiDirect with Wpa does, and Off never does.
            Assert.True(Vocom2Helper.IsWlanConfigurationRedAdjustmentRequired(true, config));
            Assert.False(Vocom2Helper.IsWlanConfigurationRedAdjustmentRequired(false, config));
            config.WlanType = WlanType.WiFiDirect;
            Assert.False(Vocom2Helper.IsWlanConfigurationRedAdjustmentRequired(true, config));
            config.WlanAPEncryption = WlanEncryption.Wpa;
            Assert.True(Vocom2Helper.IsWlanConfigurationRedAdjustmentRequired(true, config));
            config.WlanType = WlanType.Off;
            Assert.False(Vocom2Helper.IsWlanConfigurationRedAdjustmentRequired(true, config));
        }

        [Fact]
        public void SettingTheSerialNumberKeepsKeyOnlyForTheSameDevice()
        {
            // The serial-only call that follows keeps the stored SSID and key because the serial
            // is unchanged.
            Assert.True(Vocom2Registry.SetPreferredDevice(7160001, "VOCOM2-7160001", "individual"));
            Assert.True(Vocom2Registry.SetPreferredDevice(7160001));
            PreferredDevice stored = Vocom2Registry.PreferredDevice;
            Assert.Equal("individual", stored.Psk);
            Assert.True(stored.IsUnprotectedVocomAPWithIndividualRedPsk);

            // Another device does not inherit the stored access point.
            Assert.True(Vocom2Registry.SetPreferredDevice(7160002));
            stored = Vocom2Registry.PreferredDevice;
            // Switching to 7160002 clears both SSID and key, so the new adapter needs its
            // individual key again.
            Assert.Equal(7160002, stored.SerialNumber);
            Assert.Equal("", stored.Ssid);
            Assert.Equal("", stored.Psk);
            Assert.True(stored.IsIndividualRedPskRequired);
        }
    }
}
