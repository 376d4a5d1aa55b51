/*
 * Drives the tray application end to end. Each test writes adapters into the device list file and
 * registry values, starts SysTrayApp, then pumps the Windows Forms message loop until the icon,
 * menu, balloons or forms reach the expected state. The simulated adapters read the device list,
 * the state files beside it and the NATIVEWIFI_NETWORKS file, so rewriting those files mid-test
 * changes what the app sees on its next poll. The constructor shortens timings through registry
 * values so changes show within WaitFor's 20 s limit. Dispose shuts the app down, so each test
 * gets a fresh one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LorreLor.Settings;
using Microsoft.Win32;
using Tests.Common;
using TortaLin.Controls;
using TortaLin.ViewModel.Data;
using VocomDevices;
using Xunit;
using static TortaLin.Utils.LocalizationHelper;

namespace TortaLin.Tests
{
    /// <summary>
    /// The tray's jobs through the objects its start creates (SysTrayApp), on this thread as its UI
    /// thread, against adapters simulated by the stand-ins of the native libraries (stubs/native)
    /// and the WLAN radio (stubs/NativeWifi).
    /// </summary>
    public class TrayJobsTests : IDisposable
    {
        /// <summary>
        /// Serial numbers of one USB and one WLAN adapter, used in the list lines and in
        /// assertions.
        /// </summary>
        const string Usb = "7160001", Wlan = "7320002";
        const string Machine = @"HKEY_LOCAL_MACHINE\SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II";
        const string User = @"HKEY_CURRENT_USER\SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II";

        readonly string deviceList;
        readonly List<string> balloons = new List<string>();
        SysTrayApp app;

        public TrayJobsTests()
        {
            TestEnvironment.Init();
            // The default list holds both adapters; tests call ListDevices to narrow it before
            // Start.
            deviceList = TestEnvironment.UseAdapterStandIn(Usb + ";Bench;1;USB", Wlan + ";Van;3;Infra");
            Environment.SetEnvironmentVariable("VOCOM_STUB_REBOOT_MS", "1000");
            // Setting the variable to null removes it, so no WLAN networks carry over from an
            // earlier test.
            Environment.SetEnvironmentVariable("NATIVEWIFI_NETWORKS", null);
            // Each test starts from these values: device list polled every 100 ms, zero
            // hysteresis, no firmware offered, no preferred device (serial 0) and push
            // notifications enabled.
            Registry.SetValue(Machine, "DeviceListUpdateTime", 100);
            Registry.SetValue(Machine, "MonitorHysteresisTime", 0);
            Registry.SetValue(Machine, "Firmware Version", "");
            Registry.SetValue(Machine, "USBResponseValidTime", 0);
            Registry.SetValue(User, "PreferredDeviceSerialNumber", 0);
            Registry.SetValue(User, "DisablePushNotification", 0);
        }

        /// <summary>
        /// The null check covers a test that fails before Start has created the app.
        /// </summary>
        public void Dispose() => app?.Shutdown();

        void Start()
        {
            app = new SysTrayApp();
            // The handler is attached before Start so balloons raised during startup are recorded
            // too.
            app.NotifyIcon.BalloonTipShown += (sender, e) => balloons.Add(app.NotifyIcon.BalloonTipText);
            app.Start();
        }

        /// <summary>
        /// Runs the message loop until the condition holds (at most 20 s).
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            // 1000 rounds of 20 ms give the 20 s limit; the final Assert fails the test if the
            // condition still does not hold.
            for (int i = 0; i < 1000 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Reads a private static icon of DeviceTrayIcon by name; the tests compare it by reference
        /// with NotifyIcon.Icon.
        /// </summary>
        static System.Drawing.Icon TrayIcon(string name) =>
            (System.Drawing.Icon)typeof(DeviceTrayIcon).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Registers firmware 2.0.0 (the simulated adapters run 1.0.0) and its package, written or
        /// missing.
        /// </summary>
        static void OfferFirmware(bool packagePresent)
        {
            // A random name ensures the package is absent when packagePresent is false.
            string package = Path.Combine(TestEnvironment.Folder, Guid.NewGuid().ToString("N") + ".pkg");
            if (packagePresent)
            {
                File.WriteAllText(package, "firmware 2.0.0");
            }
            Registry.SetValue(Machine, "Firmware Version", "2.0.0");
            Registry.SetValue(Machine, "Firmware File", package);
        }

        void ListDevices(params string[] lines) => File.WriteAllLines(deviceList, lines);

        /// <summary>
        /// Sets the supply voltage the simulated adapter measures on its vehicle side.
        /// </summary>
        void SetSupplyVoltage(string serialNumber, int millivolts) =>
            File.WriteAllText(Path.Combine(deviceList + ".state", serialNumber + ".vehicle"), "kl30=" + millivolts + "\n");

        [Fact]
        public void IconAndToolTipFollowTheMonitoredDevice()
        {
            ListDevices(Usb + ";Bench;1;USB");
            Start();
            // Traced states: normal voltage shows OK, 11000 mV shows warning, 10000 mV shows
            // error, and an empty list returns the plain icon with AppName as the tooltip.
            WaitFor(() => app.NotifyIcon.Icon == TrayIcon("TortaLinMainIconOK"));
            Assert.Contains("Bench", app.NotifyIcon.Text);
            Assert.Contains(Usb, app.NotifyIcon.Text);
            Assert.Contains(LanguageResources.IDLE, app.NotifyIcon.Text);

            SetSupplyVoltage(Usb, 11000);
            WaitFor(() => app.NotifyIcon.Icon == TrayIcon("TortaLinMainIconWarning"));
            SetSupplyVoltage(Usb, 10000);
            WaitFor(() => app.NotifyIcon.Icon == TrayIcon("TortaLinMainIconError"));

            ListDevices();
            WaitFor(() => app.NotifyIcon.Icon == TrayIcon("TortaLinMainIcon"));
            Assert.Equal(LanguageResources.AppName, app.NotifyIcon.Text);
        }

        [Fact]
        public void ContextMenuListsTheDevicesAndSelectingOneChangesTheMonitoredDevice()
        {
            Start();
            // Waits for both items and a monitored device before the menu layout is read.
            WaitFor(() => app.Tray.DeviceContextMenuItems.Count() == 2 && app.Monitor.MonitoredDeviceSerialNumber != null);
            // One item per device in list order, then a separator (as null), then Exit.
            Assert.Equal(new[] { "Bench", "Van", null, LanguageResources.ContextMenu_Exit },
                         app.NotifyIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(item => item is ToolStripSeparator ? null : item.Text));
            // Exactly one item is checked, the monitored one, so the unchecked item is the other
            // adapter.
            DeviceToolStripMenuItem other = app.Tray.DeviceContextMenuItems.Single(item => !item.IsChecked);

            other.PerformClick();
            Assert.Equal(other.Device.SerialNumber, app.Monitor.MonitoredDeviceSerialNumber);
            Assert.True(other.IsChecked);
            Assert.Single(app.Tray.DeviceContextMenuItems, item => item.IsChecked);
            Assert.Contains(other.Device.SerialNumber, app.NotifyIcon.Text);

            // ShowContextMenu reports true when the menu opens; it is closed again so the menu
            // does not stay open.
            Assert.True(app.Tray.ShowContextMenu());
            app.NotifyIcon.ContextMenuStrip.Close();
        }

        [Fact]
        public void DeviceThatGoesAwayLeavesTheMenu()
        {
            Start();
            WaitFor(() => app.Tray.DeviceContextMenuItems.Count() == 2);

            ListDevices(Usb + ";Bench;1;USB");
            WaitFor(() => app.Tray.DeviceContextMenuItems.Count() == 1);
            Assert.Equal(Usb, app.Tray.DeviceContextMenuItems.Single().Device.SerialNumber);
        }

        [Fact]
        public void AutoConnectSelectsThePairedWiredDeviceAsPreferredDevice()
        {
            ListDevices(Usb + ";Bench;1;USB");
            // The USB adapter is paired through a separate gate, which is stopped before the app
            // starts so only the app's gate polls.
            var gate = new Vocom2DeviceGate(null);
            gate.Start();
            WaitFor(() => gate.GetDevice(Usb) != null);
            Assert.True(gate.PairDevice(gate.GetDevice(Usb)));
            gate.Stop();

            Start();
            // With serial 0 as the starting preferred device, auto-connect stores the paired wired
            // adapter and then shows the DeviceConnected balloon.
            WaitFor(() => Vocom2Registry.PreferredDevice.SerialNumber == int.Parse(Usb));
            WaitFor(() => balloons.Contains(LanguageResources.ToastText_DeviceConnected));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NewAccessPointOfAnAdapterRaisesItsToastWhilePushNotificationsAreEnabled(bool enabled)
        {
            Registry.SetValue(User, "DisablePushNotification", enabled ? 0 : 1);
            string networks = Path.Combine(TestEnvironment.Folder, Guid.NewGuid().ToString("N") + ".txt");
            // One ordinary network and one whose SSID follows the adapter access point name; only
            // the latter may raise a toast.
            File.WriteAllLines(networks, new[] { "Office;90;RSNA_PSK;secret", "VOCOM2-7160005;80;RSNA_PSK;x" });
            Environment.SetEnvironmentVariable("NATIVEWIFI_NETWORKS", networks);
            ListDevices();

            Start();
            string toast = string.Format(LanguageResources.ToastText_NewDeviceFound, "VOCOM2-7160005");
            if (enabled)
            {
                WaitFor(() => balloons.Contains(toast));
                // Single shows that the Office network raises no toast of its own.
                Assert.Single(balloons);
            }
            else
            {
                // The access points are read every 2 s.
                Pump(3000);
                Assert.Empty(balloons);
            }
        }

        [Fact]
        public void BatteryWarningAndErrorRaiseTheirToasts()
        {
            ListDevices(Usb + ";Bench;1;USB");
            Start();
            // Waits for a first status so each voltage change is seen as a change from a known
            // state.
            WaitFor(() => app.Monitor.GetMonitoredDevice()?.ContainsDeviceStatus == true);

            SetSupplyVoltage(Usb, 11000);
            WaitFor(() => balloons.Contains(LanguageResources.Warning_BatteryLevel));
            SetSupplyVoltage(Usb, 10000);
            WaitFor(() => balloons.Contains(LanguageResources.Error_BatteryLevel));
            // Dropping from warning to error does not repeat the warning toast.
            Assert.Equal(1, balloons.Count(text => text == LanguageResources.Warning_BatteryLevel));
        }

        [Fact]
        public void OutdatedFirmwareShowsTheUpdatePanelAndAReminderPostponesIt()
        {
            // The package is not there, so nothing is updated.
            OfferFirmware(false);
            ListDevices(Wlan + ";Van;3;Infra");
            Start();

            WaitFor(() => app.NotificationForm.Visible);
            // Only the WLAN adapter is listed, so the panel holds a single row, for it.
            Assert.Equal(Wlan, Descendants(app.Notification).OfType<VocomUpdateItemControl>().Single().Item.SerialNumber);

            ((Button)app.Notification.Controls.Find("SetReminder15Button", true).Single()).PerformClick();
            // The panel stays hidden after another second, so the reminder postpones it rather
            // than letting the next poll reopen it.
            WaitFor(() => !app.NotificationForm.Visible);
            Pump(1000);
            Assert.False(app.NotificationForm.Visible);

            // a reset empties the panel
            VocomUpdateItemControl row = Descendants(app.Notification).OfType<VocomUpdateItemControl>().Single();
            // Reset on the updater disposes the panel's rows.
            app.Updater.Reset();
            WaitFor(() => row.IsDisposed);
        }

        [Fact]
        public void AutomaticUpdateRunsToDoneWithProgress()
        {
            // With the package present and an outdated USB adapter, the update starts without any
            // click.
            OfferFirmware(true);
            ListDevices(Usb + ";Bench;1;USB");
            Start();

            var values = new HashSet<int>();
            Label label = app.ProgressForm.Controls.OfType<Label>().Single();
            ProgressBar bar = app.ProgressForm.Controls.OfType<ProgressBar>().Single();
            int resized = 0;
            bar.SizeChanged += (sender, e) => resized++;
            // One width change raises SizeChanged exactly once.
            bar.Width += 10;
            Assert.Equal(1, resized);
            // Sampling the bar on every pump records intermediate values, later checked for one
            // strictly between 0 and 100.
            WaitFor(() =>
            {
                values.Add(bar.Value);
                return label.Text == LanguageResources.FirmwareUpdateSucceed;
            });
            Assert.True(app.ProgressForm.Visible);
            Assert.Contains(values, value => value > 0 && value < 100);
            Assert.Equal(100, bar.Value);
            // After success the updater clears UpdatingDevice while the form still shows the done
            // text; the form hides itself afterwards.
            Assert.Null(app.Updater.UpdatingDevice);

            WaitFor(() => !app.ProgressForm.Visible);
        }

        [Fact]
        public void NoUpdateStartsWhileAnotherProgramHoldsTheDeviceLock()
        {
            OfferFirmware(true);
            ListDevices(Usb + ";Bench;1;USB");
            using (var locked = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                // Another thread holds DeviceLock the way another program would; waiting on locked
                // ensures the lock is held before the app starts.
                var holder = new Thread(() =>
                {
                    using (new LorreLor.Installation.DeviceLock())
                    {
                        locked.Set();
                        release.Wait();
                    }
                });
                holder.Start();
                locked.Wait();

                Start();
                WaitFor(() => app.NotificationForm.Visible);
                Pump(1000);
                // The update offer appears, but no progress form shows while the lock is held;
                // once it is released and the thread joined, the update starts.
                Assert.False(app.ProgressForm.Visible);

                release.Set();
                holder.Join();
            }
            WaitFor(() => app.ProgressForm.Visible);
        }

        [Fact]
        public void LanguageChangeSetsTheTextsAgain()
        {
            ListDevices(Usb + ";Bench;1;USB");
            Start();
            WaitFor(() => app.NotifyIcon.Text.Contains(Usb));
            // Both texts are overwritten so the later waits can only pass if the texts are set
            // again.
            app.ExitItem.Text = app.NotifyIcon.Text = "stale";

            Registry.SetValue(User, "TortaLin Language", "de-DE");
            // OpenExisting only works once the started app has created the named event.
            using (var configurator = EventWaitHandle.OpenExisting(Vocom2Static.ConfigAppLanguageChangedSystemEventName))
            {
                configurator.Set();
            }
            WaitFor(() => app.ExitItem.Text == LanguageResources.ContextMenu_Exit);
            WaitFor(() => app.NotifyIcon.Text.Contains(Usb));
            Assert.Equal("de-DE", TortaLin.LangResources.TortaLinLanguageResources.Culture.Name);
        }

        static void Pump(int milliseconds)
        {
            // Integer division gives the rounds: 3000 ms makes 150 and 1000 ms makes 50.
            for (int i = 0; i < milliseconds / 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Depth-first, with each control before its children; the starting control itself is left
        /// out.
        /// </summary>
        static IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));
    }
}
