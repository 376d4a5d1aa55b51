/*
 * Runs the device gate end to end against two adapters listed in a device list file: one on USB
 * and one in a WLAN infrastructure network. The constructor initialises the test environment and
 * writes both adapter records. It sets two timing variables, starts the gate and waits until both
 * adapters are discovered. Each test then drives the gate the way a program would: selecting
 * adapters, reading and writing configuration, pairing, rebooting, updating and using the channel
 * mapping. Dispose stops whichever gate the field holds at that point, because the last test
 * replaces it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LorreLor;
using LorreLor.Data;
using Microsoft.Win32;
using Tests.Common;
using VocomDevices.LocateDllApi.Constants;
using Xunit;

namespace VocomDevices.Tests
{
    /// <summary>
    /// The gate's jobs, as the programs run them, against two adapters simulated by the stand-ins
    /// of the native libraries (stubs/native): one on USB, one in a WLAN infrastructure.
    /// </summary>
    public class AdapterGateTests : IDisposable
    {
        /// <summary>
        /// Serial numbers of the two adapters; each device list record is
        /// serial;name;number;connection text, so Usb is named Bench on USB and Wlan is named Van
        /// on Infra.
        /// </summary>
        const string Usb = "7160001", Wlan = "7320002";
        /// <summary>
        /// Path returned by the setup; rewriting this file changes which adapters are reported, and
        /// the folder named after it with ".state" appended holds the mapping store used in
        /// ChannelMappingIsKept.
        /// </summary>
        readonly string deviceList;
        /// <summary>
        /// Not readonly because the last test stops this gate and starts a new one in its place.
        /// </summary>
        Vocom2DeviceGate gate;

        public AdapterGateTests()
        {
            TestEnvironment.Init();
            deviceList = TestEnvironment.UseAdapterStandIn(Usb + ";Bench;1;USB", Wlan + ";Van;3;Infra");
            // Set before the gate starts, so both values are already in the process environment
            // when it makes its first calls.
            Environment.SetEnvironmentVariable("VOCOM_STUB_REBOOT_MS", "1000");
            Environment.SetEnvironmentVariable("VOCOM_STUB_STEP_MS", "5");
            gate = Started();
            // Discovery runs after Start returns, so no test begins until both records of the
            // device list have been seen.
            WaitFor(() => gate.GetDeviceCount() == 2);
        }

        /// <summary>
        /// xUnit creates and disposes a class instance per test, so every test starts its own gate
        /// and this stops it.
        /// </summary>
        public void Dispose() => gate.Stop();

        /// <summary>
        /// Creates a gate without language resources and starts it; used by the constructor and
        /// again after the restart in the last test.
        /// </summary>
        static Vocom2DeviceGate Started()
        {
            var started = new Vocom2DeviceGate(Records.NoStrings);
            started.Start();
            return started;
        }

        static void WaitFor(Func<bool> condition)
        {
            // Checks at most 200 times, 50 ms apart (about 10 seconds), then asserts once more; a
            // condition that turns true only at that last check still passes.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// Only a unique path in the test folder; no file is created, which the last test relies on
        /// to point the library setting at a file that does not exist.
        /// </summary>
        string TempFile(string extension) => Path.Combine(TestEnvironment.Folder, Guid.NewGuid().ToString("N") + extension);

        [Fact]
        public void DiscoveryListsTheAdaptersSelectsOneAndDropsOneThatGoesAway()
        {
            Assert.Equal(ConnectionType.USB, gate.GetDevice(Usb).ConnectionType);
            Assert.Equal("Van", gate.GetDevice(Wlan).Name);
            // Selecting a serial number that is not in the list fails, and IsUnknownDevice is then
            // set.
            Assert.False(gate.SelectDevice("7999999"));
            Assert.True(gate.IsUnknownDevice);
            Assert.True(gate.SelectDevice(Wlan));
            Assert.Equal(Wlan, gate.CurrentDevice.SerialNumber);

            // Removing the Wlan record, the selected adapter, makes the gate drop it after a while
            // and fall back to the unknown-device state.
            File.WriteAllLines(deviceList, new[] { Usb + ";Bench;1;USB" });
            WaitFor(() => gate.GetDeviceCount() == 1 && gate.IsUnknownDevice);
            Assert.Null(gate.GetDevice(Wlan));
        }

        [Fact]
        public void NewlySelectedAdapterIsNotRedConformityCheckedYet()
        {
            Assert.True(gate.SelectDevice(Usb));
            // The flag is set on the current device object; selecting the other adapter must yield
            // a device whose flag starts false.
            gate.CurrentDevice.IsRedConformityChecked = true;
            Assert.True(gate.SelectDevice(Wlan));
            Assert.False(gate.CurrentDevice.IsRedConformityChecked);
        }

        [Fact]
        public void ConfigurationIsReadBackAsSet()
        {
            Assert.Equal(ConfigApiResult.Success, gate.GetDeviceConfiguration(Wlan, out DeviceConfig config));
            Assert.Equal("Van", config.DeviceName);
            config.DeviceName = "Yard Truck";
            config.WlanInfraSSID = "Workshop";
            config.WlanInfraPSK = "secret-key-1";
            config.WlanAPBroadcastSSID = false;
            Assert.Equal(ConfigApiResult.Success, gate.SetDeviceConfiguration(Wlan, config));

            Assert.Equal(ConfigApiResult.Success, gate.GetDeviceConfiguration(Wlan, out DeviceConfig read));
            Assert.Equal(new object[] { "Yard Truck", "Workshop", "secret-key-1", false },
                         new object[] { read.DeviceName, read.WlanInfraSSID, read.WlanInfraPSK, read.WlanAPBroadcastSSID });
            // The backup still holds the name from before the write.
            Assert.Equal(ConfigApiResult.Success, gate.GetBackupConfiguration(Wlan, out DeviceConfig backup));
            Assert.Equal("Van", backup.DeviceName);
            // The device list learns the new name only from later status records, hence the wait.
            WaitFor(() => gate.GetDevice(Wlan).Name == "Yard Truck");
        }

        [Fact]
        public void PairingAndUnpairingShowInTheDeviceList()
        {
            Assert.Equal(ConfigApiResult.Success, gate.PairDevice(Usb, "Bench PC"));
            WaitFor(() => gate.GetDevice(Usb).PairingState == PairingType.Pair && gate.GetDevice(Usb).TesterId == "Bench PC");
            Assert.Equal(ConfigApiResult.Success, gate.UnpairDevice(Usb));
            WaitFor(() => gate.GetDevice(Usb).PairingState == PairingType.NotPair);
        }

        [Fact]
        public void FactoryDefaultsTakeEffectWithTheReboot()
        {
            gate.GetDeviceConfiguration(Usb, out DeviceConfig config);
            config.DeviceName = "Renamed";
            Assert.Equal(ConfigApiResult.Success, gate.SetDeviceConfiguration(Usb, config));
            // Factory defaults are only requested here: the name read right after is still the
            // renamed one.
            Assert.Equal(ConfigApiResult.Success, gate.SetFactoryDefaults(Usb));
            gate.GetDeviceConfiguration(Usb, out config);
            Assert.Equal("Renamed", config.DeviceName);

            // With waitForReboot the call returns once the adapter is back, so IsReboot is already
            // false and the defaults, with the name Bench from the device list, are in place.
            Assert.Equal(ConfigApiResult.Success, gate.Reboot(Usb, waitForReboot: true));
            Assert.False(gate.IsReboot(Usb));
            Assert.Equal(ConfigApiResult.Success, gate.GetDeviceConfiguration(Usb, out config));
            Assert.Equal("Bench", config.DeviceName);
        }

        [Fact]
        public void SelfTestServiceDataAndTracesAreWrittenWhereAsked()
        {
            // The report reader is disposed before the next calls to the same adapter.
            using (ConfigApiStreamReader reader = gate.SelfTest(Wlan))
            {
                Assert.Equal(ConfigApiResult.Success, reader.Result);
                Assert.Contains("Result: PASSED", reader.ReadToEnd());
            }
            // Both archives go to fresh paths in the test folder and are opened with Ionic.Zip to
            // check their entries.
            string serviceData = TempFile(".zip"), traces = TempFile(".zip");
            Assert.Equal(ConfigApiResult.Success, gate.GetServiceData(Wlan, serviceData));
            Assert.Equal(ConfigApiResult.Success, gate.GetTraces(Wlan, traces));
            using (var zip = Ionic.Zip.ZipFile.Read(serviceData))
            {
                Assert.Contains("errormemory.txt", zip.EntryFileNames);
            }
            using (var zip = Ionic.Zip.ZipFile.Read(traces))
            using (var reader = new StreamReader(zip["trace.txt"].OpenReader()))
            {
                // The trace text is expected to mention the self test run above, so the self test
                // must come first.
                Assert.Contains("SelfTest", reader.ReadToEnd());
            }
        }

        [Fact]
        public void UpdateRunsFromStartToDoneWithProgress()
        {
            string package = TempFile(".pkg");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                // VERSION_INFO lists one line per part as NAME=version:file.
                zip.AddEntry("package/VERSION_INFO", "BOOT=2.0.0:boot.bin\nAPP=2.0.1:app.bin\n");
                zip.Save(package);
            }
            // The update only starts here; InProgress is returned and the progress is polled
            // below.
            Assert.Equal(ConfigApiResult.InProgress, gate.RunDeviceUpdate(Wlan, package));

            var seen = new System.Collections.Generic.List<(UpdateState, int)>();
            ConfigApiResult result;
            // Polls every 10 ms until the result leaves InProgress, keeping each state and
            // percentage so the asserts can check that both Upload and Update appeared, the latter
            // with progress above 0.
            while ((result = gate.GetDeviceUpdateProgress(Wlan, out UpdateState state, out int progress)) == ConfigApiResult.InProgress)
            {
                seen.Add((state, progress));
                Thread.Sleep(10);
            }
            Assert.Equal(ConfigApiResult.Success, result);
            Assert.Contains(seen, s => s.Item1 == UpdateState.Upload);
            Assert.Contains(seen, s => s.Item1 == UpdateState.Update && s.Item2 > 0);
            // The configurator asks for the reboot after the upload; the adapter comes back with the package's version.
            Thread.Sleep(1000);
            Assert.Equal(ConfigApiResult.Success, gate.Reboot(Wlan, waitForReboot: true));
            // 2.0.1 is the APP version of the package, not the BOOT one.
            Assert.Equal("2.0.1", gate.GetDevice(Wlan).PackageVersion);
            // An empty package path is refused with INVALID_DEVICE_ID, the same code an unknown
            // serial number gets.
            Assert.Equal(ConfigApiResult.INVALID_DEVICE_ID, gate.RunDeviceUpdate(Wlan, ""));
        }

        [Fact]
        public void CountryCodeIsKeptAndNoCertificateReadsEmpty()
        {
            Assert.Equal(ConfigApiResult.Success, gate.SetCountryCode(Wlan, "DE"));
            Assert.Equal(ConfigApiResult.Success, gate.GetCountryCode(Wlan, out string country));
            Assert.Equal("DE", country);

            // No certificate yet: the wrapper turns the library's "no certificate" into Success.
            Assert.Equal(ConfigApiResult.Success, gate.GetCertificateInformation(Wlan, out string info));
            Assert.Equal(string.Empty, info);
        }

        [Fact]
        public void ChannelMappingIsKept()
        {
            // Creates the mapping of the USB adapter under the name Bench; the result of this call
            // is not checked.
            gate.SetDefaultDeviceMapping(Usb, "Bench");
            Assert.Equal(LocateApiResult.Ok, gate.UpdateDeviceMappingName(Usb, "Bench 2"));
            Assert.Equal(LocateApiResult.Ok, gate.GetDeviceMappingItem(1, out var item));
            // Item 1 is the mapping just made: mode AUTO, the object "SN" plus the serial number,
            // and the new name.
            Assert.Equal(new[] { "AUTO", "SN" + Usb, "Bench 2" }, new[] { item.Mode, item.Object, item.Name });
            Assert.Equal(LocateApiResult.Ok, gate.GetDeviceNumbers(out var sections));
            Assert.Equal(8, sections.Count);

            // Sections the locate library cannot read are left out: here its mapping store is unreadable.
            string store = Path.Combine(deviceList + ".state", "mapping.txt");
            // Replacing the store file with a directory of the same name keeps the path but makes
            // it unreadable.
            File.Delete(store);
            Directory.CreateDirectory(store);
            // The call still reports Ok; the unreadable sections are simply missing from the
            // result.
            Assert.Equal(LocateApiResult.Ok, gate.GetDeviceNumbers(out sections));
            Assert.Empty(sections);
        }

        [Fact]
        public void UnknownSerialNumberAndMissingConfigLibraryAreRefused()
        {
            Assert.Equal(ConfigApiResult.INVALID_DEVICE_ID, gate.GetCountryCode("7999999", out _));
            Assert.Equal(ConfigApiResult.INVALID_DEVICE_ID, gate.GetDeviceConfiguration("7999999", out _));

            // The gate is stopped before the registry setting for the config library is pointed at
            // a file that does not exist.
            gate.Stop();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II"))
            {
                key.SetValue("Config Dll", TempFile(".so"));
            }
            // Reassigned to the field so Dispose stops the new gate.
            gate = Started();
            Assert.False(gate.IsConfigApi);
            // Discovery still finds both adapters without the config library.
            WaitFor(() => gate.GetDeviceCount() == 2);
            // Config calls on a known adapter now give ConfigApiNotLoaded, while
            // GetDeviceConfiguration reports INVALID_DEVICE_ID instead.
            Assert.Equal(ConfigApiResult.ConfigApiNotLoaded, gate.SetCountryCode(Usb, "DE"));
            Assert.Equal(ConfigApiResult.INVALID_DEVICE_ID, gate.GetDeviceConfiguration(Usb, out _));
        }
    }
}
