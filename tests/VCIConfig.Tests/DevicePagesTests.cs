/*
 * Runs the error memory and log download work against one USB adapter, registered through
 * TestEnvironment.UseAdapterStandIn and found through a started device gate. The constructor waits
 * for the adapter before each test, and Dispose stops the gate, so each test gets its own gate.
 * The download test calls DeviceDataDownloadDialogController's private steps in order: create a
 * working folder, fetch the service data into it, unzip it, add the local Windows logs, then zip
 * everything and remove the working folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Generics.Utils;
using LorreLor;
using LorreLor.Logging;
using Tests.Common;
using VCIConfig.Dialogs;
using VocomDevices;
using Xunit;

namespace VCIConfig.Tests
{
    /// <summary>
    /// The work below the device pages, against the adapter stand-in: the error memory page's read
    /// and clear, and the log download's service data, local logs and zip.
    /// </summary>
    public class DevicePagesTests : IDisposable
    {
        /// <summary>
        /// Serial of the only adapter. It goes into the semicolon-separated entry for
        /// UseAdapterStandIn and addresses every gate call.
        /// </summary>
        const string Usb = "7160001";
        readonly Vocom2DeviceGate gate;

        public DevicePagesTests()
        {
            TestEnvironment.Init();
            TestEnvironment.UseAdapterStandIn(Usb + ";Bench;1;USB");
            gate = new Vocom2DeviceGate(new DeviceLangResources());
            gate.Start();
            // The gate finds devices in the background; up to 200 waits of 50 ms give it about ten
            // seconds before the assert fails.
            for (int i = 0; i < 200 && gate.GetDevice(Usb) == null; i++) Thread.Sleep(50);
            Assert.NotNull(gate.GetDevice(Usb));
        }

        public void Dispose() => gate.Stop();

        // The error memory page reads the adapter's memory line by line into rows and clears it.
        [Fact]
        public void ErrorMemoryIsReadAndCleared()
        {
            // The returned reader carries a Result for the read itself, and the using disposes it
            // before the clear.
            using (ConfigApiStreamReader stream = gate.GetErrorMemory(Usb))
            {
                Assert.Equal(ConfigApiResult.Success, stream.Result);
                // The first line parses into a power-up entry; EndOfStream right after shows it is
                // the only one stored.
                var powerUp = new ErrorMemoryItem(stream.ReadLine());
                Assert.Equal(new object[] { ErrorMemoryItem.Source.Power, "1010", "Power up" },
                             new object[] { powerUp.ErrorSource, powerUp.ErrorCode, powerUp.ErrorOriginalDescription });
                Assert.True(stream.EndOfStream);
            }

            // After the clear, a new read still succeeds but yields no lines, which tells an
            // emptied memory apart from a failed read.
            Assert.Equal(ConfigApiResult.Success, gate.ClearErrorMemory(Usb));
            using (ConfigApiStreamReader stream = gate.GetErrorMemory(Usb))
            {
                Assert.Equal(ConfigApiResult.Success, stream.Result);
                Assert.True(stream.EndOfStream);
            }
        }

        // DeviceDataDownloadDialogController's steps after the folder is chosen, as its OK action
        // runs them (the dialog around them needs WPF).
        [Fact]
        public void LogDownloadZipsServiceDataAndTheNewestLocalLogs()
        {
            Type type = typeof(DeviceDataDownloadDialogController);
            // GetUninitializedObject skips every constructor, so only the fields set below are
            // filled, and the steps under test may use nothing else.
            var controller = FormatterServices.GetUninitializedObject(type);
            // Designator is a private nested type built from the serial; its
            // ServiceDataLogFileName gives the name the service data is saved under.
            object designator = Activator.CreateInstance(type.GetNestedType("Designator", BindingFlags.NonPublic), Usb);
            type.GetField("designator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, designator);
            // Result starts as Passed, and the final check shows that no step set it to anything
            // else.
            type.GetProperty("Result").SetValue(controller, ConfigApiResult.Passed);
            // Local helper that invokes a private instance method of the controller by name.
            object Call(string name, params object[] args) =>
                type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(controller, args);

            // Local logs: kept newest first until both the day count (2) and the file count (2)
            // are passed, so the third day's file stays out. Dated ahead of any other log there.
            Directory.CreateDirectory(ManagedLogOut.LogFolder);
            // Random parts in the names keep these files from clashing with logs already in the
            // shared folder.
            string[] logs = Enumerable.Range(0, 3).Select(i => Path.Combine(ManagedLogOut.LogFolder, $"test-{i}-{Guid.NewGuid():N}.log")).ToArray();
            try
            {
                for (int i = 0; i < logs.Length; i++)
                {
                    File.WriteAllText(logs[i], "log " + i);
                    // The write times are 30, 26 and 22 days ahead for i = 0, 1 and 2, so they are
                    // the newest files there and their order is fixed.
                    File.SetLastWriteTime(logs[i], DateTime.Now.AddDays(30 - 4 * i));
                }

                string target = Path.Combine(TestEnvironment.Folder, Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(target);
                // CreateWorkingFolder returns a new folder where the downloaded and gathered files
                // are collected until they are zipped into target.
                var working = (string)Call("CreateWorkingFolder", target, true);
                string downloaded = Path.Combine(working, (string)designator.GetType().GetProperty("ServiceDataLogFileName").GetValue(designator));
                Assert.Equal(ConfigApiResult.Success, gate.GetServiceData(Usb, downloaded));
                // Unzipping the service data yields the errormemory, summary and trace files that
                // the zip check below finds in the device folder.
                Assert.Equal(ConfigApiResult.Passed, Call("UnzipDeviceLogFiles", working, downloaded));
                Assert.Equal(ConfigApiResult.Passed, Call("GatherWindowsLogFiles", working));
                // ZipMergedLogFiles returns the zip path through its third parameter, which Invoke
                // writes back into args[2].
                var args = new object[] { target, working, null };
                Assert.Equal(ConfigApiResult.Passed, Call("ZipMergedLogFiles", args));

                // The zip lands in target with the serial in its name, and the working folder is
                // gone once the zip is written.
                Assert.StartsWith(Path.Combine(target, $"VocomII_Logs_{Usb}_"), (string)args[2]);
                Assert.False(Directory.Exists(working));
                using (var zip = Ionic.Zip.ZipFile.Read((string)args[2]))
                {
                    // Backslashes become slashes and the names are sorted, so the compare depends
                    // neither on how the zip stores its paths nor on their order.
                    var entries = zip.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName.Replace('\\', '/')).OrderBy(n => n);
                    Assert.Equal(new[] { "Vocom II Device/errormemory.txt", "Vocom II Device/summary.txt", "Vocom II Device/trace.txt",
                                         "Vocom II Windows/" + Path.GetFileName(logs[0]), "Vocom II Windows/" + Path.GetFileName(logs[1]) }, entries);
                }
                Assert.Equal(ConfigApiResult.Passed, type.GetProperty("Result").GetValue(controller));
            }
            finally
            {
                // Runs even when an assert fails, since future-dated logs left in the shared
                // folder would count as the newest logs in later runs.
                foreach (string log in logs) File.Delete(log);
            }
        }
    }
}
