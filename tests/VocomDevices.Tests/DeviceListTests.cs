/*
 * Drives the locate wrapper's device list update directly, passing explicit timestamps in
 * milliseconds instead of waiting, so valid times, idle hysteresis and reboot timing can be
 * checked to the millisecond. The constructor writes short response times to the registry only
 * while the wrapper is created. Each Update call merges the given records into the shared
 * dictionary and reports whether the list changed; calling it without records means every known
 * adapter is missing at that time.
 */
using System.Collections.Generic;
using LorreLor.Data;
using Microsoft.Win32;
using Tests.Common;
using VocomDevices.LocateDllApi;
using VocomDevices.LocateDllApi.Structures;
using Xunit;

namespace VocomDevices.Tests
{
    public class DeviceListTests
    {
        const string SN = "7160001";
        /// <summary>
        /// Keyed by serial number; the wrapper adds, changes and removes entries in it across
        /// calls.
        /// </summary>
        readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();
        readonly BaseLocateAPI api;

        public DeviceListTests()
        {
            TestEnvironment.Init();
            // The wrapper reads its times from the registry when it is made (idle hysteresis: the
            // default 5000 ms); the other tests keep the defaults.
            var times = new Dictionary<string, int> { ["USBResponseValidTime"] = 1000, ["WLANResponseValidTime"] = 3000, ["TimeAfterReboot"] = 60000 };
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II"))
            {
                foreach (var time in times) key.SetValue(time.Key, time.Value);
                api = new BaseLocateAPI(null);
                foreach (var time in times) key.DeleteValue(time.Key);
            }
        }

        /// <summary>
        /// True when the update added, changed or removed a device.
        /// </summary>
        bool Update(long now, params MULTICAST[] records) => api.UpdateDeviceList(devices, records, now);

        [Fact]
        public void DevicesAreAddedChangedAndKept()
        {
            Assert.True(Update(0, Records.Multicast(SN), Records.Multicast("7320002", connection: "AP")));
            Assert.Equal(2, devices.Count);
            // The same records again at 100 ms change nothing; a new name at 200 ms counts as a
            // change.
            Assert.False(Update(100, Records.Multicast(SN), Records.Multicast("7320002", connection: "AP")));
            Assert.True(Update(200, Records.Multicast(SN, name: "Renamed"), Records.Multicast("7320002", connection: "AP")));
            Assert.Equal("Renamed", devices[SN].Name);
        }

        // Records of two adapters are unrelated, whatever they measure.
        [Fact]
        public void MeasurementsOfAnotherDeviceAreNoChange()
        {
            var device = new Device(SN, Records.NoStrings) { Kl30mV = 12000 };
            Assert.Equal(Device.DataContentTypeEnum.Unknown, device.HasDynamicDataChanged(new Device("7320002", Records.NoStrings) { Kl30mV = 11000 }));
            Assert.Equal(Device.DataContentTypeEnum.Changed, device.HasDynamicDataChanged(new Device(SN, Records.NoStrings) { Kl30mV = 11000 }));
        }

        [Fact]
        public void MissingDeviceIsRemovedAfterTheValidTimeOfItsConnection()
        {
            Update(0, Records.Multicast(SN, connection: "USB"), Records.Multicast("7320002", connection: "AP"));

            // The USB valid time is 1000 ms: at exactly 1000 the USB adapter is kept, at 1001 it
            // is removed, while the AP adapter, on the 3000 ms WLAN time, goes only at 3001.
            Assert.False(Update(1000));
            Assert.Equal(2, devices.Count);
            Assert.True(Update(1001));
            Assert.False(devices.ContainsKey(SN));
            Assert.True(Update(3001));
            Assert.Empty(devices);
        }

        [Fact]
        public void IdleIsShownOnlyAfterTheHysteresisTime()
        {
            Update(0, Records.Multicast(SN, "DIAGNOSIS"));
            Update(1000, Records.Multicast(SN, "IDLE"));
            // IDLE at 1000 ms comes only 1000 ms after DIAGNOSIS, well within the 5000 ms
            // hysteresis.
            Assert.Equal(State.Diagnostic, devices[SN].State);
            // Back in diagnosis the waiting starts again.
            Update(3000, Records.Multicast(SN, "DIAGNOSIS"));
            Update(4000, Records.Multicast(SN, "IDLE"));
            // The wait counts from the first IDLE at 4000 ms: at 8999 (4999 ms later) the state is
            // still Diagnostic, and at 9000 (5000 ms later) it turns Idle.
            Update(8999, Records.Multicast(SN, "IDLE"));
            Assert.Equal(State.Diagnostic, devices[SN].State);
            Update(9000, Records.Multicast(SN, "IDLE"));
            Assert.Equal(State.Idle, devices[SN].State);
        }

        [Fact]
        public void RebootRunsFromRequestToReturn()
        {
            Update(0, Records.Multicast(SN));
            Device device = devices[SN];
            // The reboot is requested at 100 ms; the records default to USB, so the normal valid
            // time would be 1000 ms.
            api.BeginReboot(device, 100);
            Assert.True(device.IsReboot);

            // Gone during the reboot: kept in the list, far beyond its valid time.
            Update(500);
            Assert.Equal(Device.RebootTypeEnum.Reboot, device.RebootState);
            // At 50000 ms, far past the USB time but within the 60000 ms TimeAfterReboot, the same
            // object is still listed.
            Update(50000);
            Assert.Same(device, devices[SN]);

            // BOOTING still counts as rebooting; the IDLE that follows ends the reboot and resets
            // RebootState.
            Update(51000, Records.Multicast(SN, "BOOTING"));
            Assert.True(device.IsReboot);
            Update(52000, Records.Multicast(SN, "IDLE"));
            Assert.Equal(Device.RebootTypeEnum.Unknown, device.RebootState);
            // Back to the normal valid time.
            Assert.True(Update(53001));
            Assert.Empty(devices);
        }

        [Fact]
        public void RebootTimesOut()
        {
            Update(0, Records.Multicast(SN));
            Device device = devices[SN];
            api.BeginReboot(device, 0);

            // Never went down.
            Update(60001, Records.Multicast(SN));
            // Requested at 0 and the adapter kept reporting, so at 60001 ms, just past
            // TimeAfterReboot, the reboot times out.
            Assert.Equal(Device.RebootTypeEnum.Timeout, device.RebootState);

            api.BeginReboot(device, 70000);
            Update(71000);
            // A second reboot at 70000 where the adapter does go away: at 130001, 60001 ms later,
            // it is dropped, and the removed object keeps the Timeout state.
            Assert.True(Update(130001));
            Assert.Empty(devices);
            Assert.Equal(Device.RebootTypeEnum.Timeout, device.RebootState);
        }
    }
}
