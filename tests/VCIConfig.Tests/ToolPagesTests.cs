/*
 * Runs the connection test classes and the log level calls against two adapters registered through
 * UseAdapterStandIn, one on USB and one on DoIP; each test writes its adapter's vehicle lines into
 * a <serial>.vehicle file in the state folder. The constructor starts a gate, waits until both
 * adapters are listed, and sets the static ComTestParamsImpl.DeviceGate, through which the test
 * classes reach the adapters. Dispose clears that static field and then stops the gate, so no gate
 * stays set after a test.
 */
using System;
using System.IO;
using System.Threading;
using LorreLor;
using Tests.Common;
using VCIConfig.ComTest;
using VocomDevices;
using VocomDevices.LocateDllApi.Constants;
using Xunit;

namespace VCIConfig.Tests
{
    // The work below the connection test and logging pages, as they call it,
    // against the adapter stand-in: a USB adapter and a DoIP adapter, each plugged into a vehicle
    // given by its <serial>.vehicle file in the stand-in's state folder.
    public class ToolPagesTests : IDisposable
    {
        /// <summary>
        /// Serials of the two adapters; each also names that adapter's vehicle file.
        /// </summary>
        const string Usb = "7160001", DoIP = "7480003";
        readonly string stateFolder;
        readonly Vocom2DeviceGate gate = new Vocom2DeviceGate(new DeviceLangResources());

        public ToolPagesTests()
        {
            TestEnvironment.Init();
            // The state folder is the path UseAdapterStandIn returns with ".state" appended; it is
            // created here because the vehicle files are written into it.
            stateFolder = TestEnvironment.UseAdapterStandIn(Usb + ";Bench;1;USB", DoIP + ";Yard;4;Infra") + ".state";
            Directory.CreateDirectory(stateFolder);
            gate.Start();
            // Up to 200 waits of 50 ms, until both adapters are listed.
            for (int i = 0; i < 200 && gate.GetDeviceCount() < 2; i++) Thread.Sleep(50);
            Assert.Equal(2, gate.GetDeviceCount());
            ComTestParamsImpl.DeviceGate = gate;
        }

        public void Dispose()
        {
            ComTestParamsImpl.DeviceGate = null;
            gate.Stop();
        }

        /// <summary>
        /// Writes one key=value line per vehicle line; with no lines the file is empty and nothing
        /// counts as plugged in.
        /// </summary>
        void Vehicle(string serial, params string[] lines) => File.WriteAllLines(Path.Combine(stateFolder, serial + ".vehicle"), lines);

        // As TestConnectionController runs a CAN line: auto baud first, tester present at 500 kBit/s after.
        [Fact]
        public void VehicleLinesAreDetectedWithTheirBaudRate()
        {
            Vehicle(Usb, "can1=250000", "j1708=9600");
            var can = new ComTestImpl_CAN();
            // Baudrate 0 runs auto detection, and with "can1=250000" channel 0 detects 250000.
            var autoBaud = new ComTestParamsImpl(Usb) { Channel = 0, Baudrate = 0, BaudrateFactor = 1000 };
            Assert.True(can.Run(autoBaud));
            Assert.Equal("250000", can.GetDetectedBaudrate());

            var testerPresent = new ComTestParamsImpl(Usb) { Channel = 0, Baudrate = 500000 };
            // At a fixed 500000 the 250000 line does not answer, so Run fails and the detected
            // rate reads "0"; channel 1 has no line at all.
            Assert.False(can.Run(testerPresent));
            Assert.Equal("0", can.GetDetectedBaudrate());
            Assert.False(can.Run(new ComTestParamsImpl(Usb) { Channel = 1 }));

            var j1708 = new ComTestImpl_J1708();
            // J1708 needs no settings, and "j1708=9600" is reported as 9600.
            Assert.True(j1708.Run(new ComTestParamsImpl(Usb)));
            Assert.Equal("9600", j1708.GetDetectedBaudrate());

            // nothing plugged in, an adapter not listed, no gate
            Assert.False(j1708.Run(new ComTestParamsImpl(DoIP)));
            Assert.False(can.Run(new ComTestParamsImpl("7999999")));
            ComTestParamsImpl.DeviceGate = null;
            // Once the static gate is cleared, even the auto baud run that passed above fails.
            Assert.False(can.Run(autoBaud));
        }

        [Fact]
        public void EthernetDetectionFollowsTheVehicleOnDoIPAdaptersOnly()
        {
            var doipParams = new ComTestParamsImpl(DoIP);
            using (var doip = new ComTestImpl_DoIP())
            {
                Vehicle(DoIP, "doip=A");
                // "doip=A" gives TypeA, and the adapter status read through the gate shows
                // DoipVariantA too.
                Assert.Equal(DoIPEthernetDetection.TypeA, doip.GetDoIPConfiguration(doipParams));
                Assert.True(doip.Run(doipParams));
                // the adapter's status tells the same
                Device device = gate.GetDevice(DoIP);
                Assert.Equal(ConfigApiResult.Success, gate.GetDeviceStatus(device, false));
                Assert.Equal(Device.DoipStatusEnum.DoipVariantA, device.DoipState);

                Vehicle(DoIP, "doip=B");
                // TriggerDoIPDetection runs the detection again after the vehicle file has changed
                // to "doip=B".
                Assert.True(doip.TriggerDoIPDetection(doipParams));
                Assert.Equal(DoIPEthernetDetection.TypeB, doip.GetDoIPConfiguration(doipParams));

                Vehicle(DoIP);
                // An empty vehicle file gives NotDetected, and Run fails.
                Assert.Equal(DoIPEthernetDetection.NotDetected, doip.GetDoIPConfiguration(doipParams));
                Assert.False(doip.Run(doipParams));

                Vehicle(Usb, "doip=A");
                // The USB adapter refuses the trigger and reports NotDetected even with "doip=A"
                // in its vehicle file.
                Assert.False(doip.TriggerDoIPDetection(new ComTestParamsImpl(Usb)));
                Assert.Equal(DoIPEthernetDetection.NotDetected, doip.GetDoIPConfiguration(new ComTestParamsImpl(Usb)));
            }
        }

        // The modules, levels and stream sizes LoggingPreferences reads and writes.
        [Fact]
        public void LogLevelsOfThePageAreKept()
        {
            // Each module must already report a level from the enum before anything is set.
            string[] modules = { "J2534", "J2534-1", "RP1210C", "VocomConfiguration", "VocomLocate", "VocomService", "VocomConfiguratorGUI", "VocomMonitor" };
            foreach (string module in modules)
            {
                Assert.Equal(LocateApiResult.Ok, gate.GetLogLevel(module, out string unset));
                Assert.True(Enum.IsDefined(typeof(VocomLoggingDefines.VocomLoggingLevelEnum), unset), unset);
            }
            // Each enum name written to the last module is read back unchanged.
            foreach (string level in Enum.GetNames(typeof(VocomLoggingDefines.VocomLoggingLevelEnum)))
            {
                Assert.Equal(LocateApiResult.Ok, gate.SetLogLevel("VocomMonitor", level));
                Assert.Equal(LocateApiResult.Ok, gate.GetLogLevel("VocomMonitor", out string read));
                Assert.Equal(level, read);
            }
            // "_StreamSize" uses the same get and set calls and keeps either a number or
            // "INFINITE".
            foreach (string size in new[] { "1024", "INFINITE" })
            {
                Assert.Equal(LocateApiResult.Ok, gate.SetLogLevel("_StreamSize", size));
                Assert.Equal(LocateApiResult.Ok, gate.GetLogLevel("_StreamSize", out string read));
                Assert.Equal(size, read);
            }
            // A level name outside the enum is refused.
            Assert.NotEqual(LocateApiResult.Ok, gate.SetLogLevel("VocomMonitor", "LOUD"));
        }
    }
}
