/*
 * Checks the static conversions that copy a locate status record, or a fuller device status
 * record, into a Device: serial number, name, variant, state, connection type, pairing state,
 * address, measurements and qualities. Each conversion returns whether anything the device list
 * shows has changed, which tells a first fill from a repeated record. Records come from
 * Records.Multicast, so every field not passed keeps the default given there.
 */
using LorreLor.Data;
using VocomDevices.ConfigDllApi;
using VocomDevices.ConfigDllApi.Structures;
using Xunit;

namespace VocomDevices.Tests
{
    public class MulticastMappingTests
    {
        [Fact]
        public void RecordFillsTheDevice()
        {
            // Paired flag 2 gives Protected, and the variant 1 that Records.Multicast always sets
            // gives Tough.
            var record = Records.Multicast("7160001", "DIAGNOSIS", "AP", "Workshop 1", paired: 2);
            var device = new Device(Records.NoStrings);

            Assert.True(BaseConfigAPI.NativeMulticastToDevice(record, device));
            Assert.Equal("7160001", device.SerialNumber);
            Assert.Equal("Workshop 1", device.Name);
            Assert.Equal(Variant.Tough, device.Variant);
            Assert.Equal(State.Diagnostic, device.State);
            Assert.Equal(ConnectionType.AccessPoint, device.ConnectionType);
            Assert.Equal(PairingType.Protected, device.PairingState);
            // The same record again changes nothing the device list shows.
            Assert.False(BaseConfigAPI.NativeMulticastToDevice(record, device));
        }

        [Theory]
        [InlineData("IDLE", State.Idle)]
        [InlineData("UPDATE", State.Update)]
        [InlineData("UPDATE2", State.Update2)]
        [InlineData("BOOTING", State.Booting)]
        [InlineData("REBOOT", State.Unknown)]
        public void StatusTextGivesTheState(string status, State expected)
        {
            var device = new Device(Records.NoStrings);
            BaseConfigAPI.NativeMulticastToDevice(Records.Multicast("7160001", status), device);
            Assert.Equal(expected, device.State);
        }

        [Theory]
        [InlineData("Infra", ConnectionType.WlanIf)]
        [InlineData("Direct", ConnectionType.WlanDirect)]
        [InlineData("USB", ConnectionType.USB)]
        [InlineData("Ethernet", ConnectionType.Unknown)]
        public void ConnectionTextGivesTheConnectionType(string connection, ConnectionType expected)
        {
            var device = new Device(Records.NoStrings);
            BaseConfigAPI.NativeMulticastToDevice(Records.Multicast("7160001", connection: connection), device);
            Assert.Equal(expected, device.ConnectionType);
        }

        [Theory]
        [InlineData(1, PairingType.Pair)]
        [InlineData(7, PairingType.NotPair)]
        public void PairedFlagGivesThePairingState(byte paired, PairingType expected)
        {
            var device = new Device(Records.NoStrings);
            BaseConfigAPI.NativeMulticastToDevice(Records.Multicast("7160001", paired: paired), device);
            Assert.Equal(expected, device.PairingState);
        }

        [Fact]
        public void SerialNumberFillingAllBytesAndDisabledAddressesAreRead()
        {
            // A nine-digit serial number, per the test name one that fills every byte of its
            // field, is read back whole.
            var record = Records.Multicast("716000123");
            "192.168.0.2".CopyTo(0, record._IPv4Address, 0, 11);
            var device = new Device(Records.NoStrings);
            BaseConfigAPI.NativeMulticastToDevice(record, device);
            Assert.Equal("716000123", device.SerialNumber);
            // The address counts only while its enable flag is set.
            Assert.Equal(string.Empty, device.IPv4Address);
        }

        [Fact]
        public void DeviceStatusGivesQualitiesAndMeasurements()
        {
            var status = new DEVICESTATUS();
            status.Multicast = Records.Multicast("7160001", name: "Renamed");
            status.StatusInformation.dwKL30 = 12650;
            status.StatusInformation.dwKL15 = 499;
            status.VbatAndWlanQStatus.WlanQuality = WlanQuality.Good;
            status.VbatAndWlanQStatus.VBatQuality = BatteryQuality.VERYEMPTY;
            status.FirmwareInformation.Sf2FwVersion = "1.4.0-S";
            var device = new Device(Records.NoStrings) { Name = "Old" };

            // With the last argument false the name is kept and the call returns false, yet the
            // measurements and qualities are taken over: KL15 at 499 reads as 0, VERYEMPTY becomes
            // Critical_Low, and the "-S" firmware counts as secure.
            Assert.False(BaseConfigAPI.NativeDeviceStatusToDevice(status, device, false));
            Assert.Equal("Old", device.Name);
            Assert.Equal(12650u, device.Kl30mV);
            Assert.Equal(0u, device.Kl15mV);
            Assert.Equal(WlanQuality.Good, device.CurrentWlanQuality);
            Assert.Equal(BatteryQuality.Critical_Low, device.CurrentVbatQuality);
            Assert.True(device.IsSF2SecureFirmwareInstalled);
            Assert.True(device.ContainsDeviceStatus);

            // With the flag true the record's name is applied, which counts as a change.
            Assert.True(BaseConfigAPI.NativeDeviceStatusToDevice(status, device, true));
            Assert.Equal("Renamed", device.Name);
        }
    }
}
