/*
 * Tests discovery, auto-connect and disconnect of the wireless networks adapters open themselves.
 * The radio is described by a file of name;number;authentication;key lines, and the wireless
 * client finds that file through an environment variable. Each test writes the file and stores the
 * preferred device in the registry. It then builds a manager that records every state change and
 * calls discovery, scanning, auto-connect and safe disconnect in the order a program would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BRIVEFEN.Network;
using LorreLor.Data;
using LorreLor.Settings;
using NativeWifi;
using Tests.Common;
using VocomNetworks.AccessPoints;
using Xunit;

namespace VocomNetworks.Tests
{
    public class AccessPointTests
    {
        /// <summary>
        /// A network name in the default form for adapter 7150001.
        /// </summary>
        private const string Ssid = "VOCOM2-7150001";
        /// <summary>
        /// Unique per test instance, so tests never share a radio description.
        /// </summary>
        private readonly string networksFile = Path.Combine(TestEnvironment.Folder, Guid.NewGuid().ToString("N") + ".txt");
        /// <summary>
        /// State changes in the order the manager raised them.
        /// </summary>
        private readonly List<VapState> states = new List<VapState>();

        public AccessPointTests()
        {
            TestEnvironment.Init();
            // Points the wireless client at this test's file; the last test clears the variable
            // again.
            Environment.SetEnvironmentVariable(WlanClient.NetworksFileVariable, networksFile);
        }

        private void Radio(params string[] networks) => File.WriteAllLines(networksFile, networks);

        /// <summary>
        /// The optional delegate lists serial numbers of adapters already connected, whose networks
        /// are not announced as new.
        /// </summary>
        private VocomAccessPointManager Manager(Func<List<int>> connectedSerialNumbers = null)
        {
            var manager = new VocomAccessPointManager(connectedSerialNumbers);
            manager.VocomAccessPointManagerStateChanged += (_, e) => states.Add(e.NewState);
            return manager;
        }

        [Fact]
        public async Task NewAdapterNetworkIsAnnouncedOnce()
        {
            Vocom2Registry.SetPreferredDevice(0, null, null);
            Radio("Office;80;RSNA_PSK;secret", "VOCOM2-7150002;70;RSNA_PSK;x", Ssid + ";60;RSNA_PSK;x");
            var detected = new List<int>();
            // 7150002 is connected already, so its access point is no news.
            var manager = Manager(() => new List<int> { 7150002 });
            manager.NewVocomAccessPointDetected += (_, e) => detected.Add(e.VocomAccessPoint.SerialNumber);

            // Processing twice still announces 7150001 once; Office is not an adapter name and
            // 7150002 is connected.
            manager.ProcessNetworksAndDiscoverVocoms();
            manager.ProcessNetworksAndDiscoverVocoms();
            Assert.Equal(new[] { 7150001 }, detected);

            // A network that appears is seen after the next scan.
            File.AppendAllLines(networksFile, new[] { "VOCOM2-7150003;50;RSNA_PSK;x" });
            // Processing alone does not see the new line: the network list is refreshed only by
            // ScanForNetworksAsync.
            manager.ProcessNetworksAndDiscoverVocoms();
            Assert.Single(detected);
            await manager.ScanForNetworksAsync();
            manager.ProcessNetworksAndDiscoverVocoms();
            Assert.Equal(new[] { 7150001, 7150003 }, detected);
            // Discovery leaves the manager in Scan and raises no state change.
            Assert.Equal(VapState.Scan, manager.State);
            Assert.Empty(states);
        }

        [Fact]
        public async Task AutoConnectConnectsThePreferredAccessPoint()
        {
            // No name or key stored, so the adapter's default network name and default key apply.
            Vocom2Registry.SetPreferredDevice(7150001, null, null);
            Radio("Office;80;RSNA_PSK;secret");
            var manager = Manager();
            manager.ProcessNetworksAndDiscoverVocoms();

            // The access point appears after the last scan: auto-connect scans for it itself.
            Radio("Office;80;RSNA_PSK;secret", Ssid + ";95;RSNA_PSK;" + VocomAccessPointHelper.DefaultVocomApPsk);
            // Auto-connect raises AutoConnect and then Connected, and the value 95 from the radio
            // line comes back as Excellent quality.
            await manager.AutoConnectPreferredVocom();

            Assert.Equal(new[] { VapState.AutoConnect, VapState.Connected }, states.ToArray());
            Assert.True(VocomAccessPointHelper.IsPreferredDeviceConnected(Vocom2Registry.PreferredDevice));
            Assert.True(manager.VocomAccessPoints.Single().IsConnected);
            Assert.Equal(WlanQuality.Excellent, VocomAccessPointHelper.GetDeviceWlanQuality(Vocom2Registry.PreferredWiFiAdapter));

            // Connected already: nothing more happens.
            await manager.AutoConnectPreferredVocom();
            Assert.Equal(2, states.Count);

            // The access point goes away: the connection is lost.
            Radio("Office;80;RSNA_PSK;secret");
            await manager.ScanForNetworksAsync();
            manager.ProcessNetworksAndDiscoverVocoms();
            // Losing the network moves the manager back to Scan.
            Assert.Equal(VapState.Scan, states.Last());
        }

        [Fact]
        public async Task AutoConnectWithAWrongKeyFallsBackToScan()
        {
            // The stored key differs from the one the radio accepts.
            Vocom2Registry.SetPreferredDevice(7150001, "WORKSHOP-1", "old-key-123");
            Radio("WORKSHOP-1;80;RSNA_PSK;new-key-456");
            var manager = Manager();

            await manager.AutoConnectPreferredVocom();

            // The failed connect returns to Scan and does not leave the manager suspended.
            Assert.Equal(new[] { VapState.AutoConnect, VapState.Scan }, states.ToArray());
            Assert.False(VocomAccessPointHelper.IsPreferredDeviceConnected(Vocom2Registry.PreferredDevice));
            Assert.False(manager.IsSuspended);
        }

        [Fact]
        public async Task AutoConnectWaitsForAnIndividualKey()
        {
            Vocom2Registry.SetPreferredDevice(7160001, null, null);
            Radio("VOCOM2-7160001;80;RSNA_PSK;individual");

            // For this adapter no connection is attempted and no state is raised, although its
            // network is in range.
            await Manager().AutoConnectPreferredVocom();

            Assert.Empty(states);
        }

        [Fact]
        public async Task SafeDisconnectLeavesOnlyThePreferredAccessPoint()
        {
            Vocom2Registry.SetPreferredDevice(7150001, null, null);
            Radio("Office;80;RSNA_PSK;secret", Ssid + ";60;RSNA_PSK;" + VocomAccessPointHelper.DefaultVocomApPsk);
            var manager = Manager();
            IVocomAccessPointManagerBase managerBase = manager;
            // The single interface the file describes, used to watch the current connection.
            WlanInterface radio = new WlanClient().Interfaces.Single();

            // Another network stays connected.
            radio.SetProfile("Office", "secret");
            Assert.True(radio.Connect("Office"));
            // Safe disconnect of the preferred adapter leaves a connection to another network
            // alone.
            await managerBase.SafeDisconnectAsync(Vocom2Registry.PreferredDevice, true);
            Assert.Equal("Office", radio.CurrentConnection);

            await manager.AutoConnectPreferredVocom();
            // Auto-connect makes the adapter's network current, and safe disconnect then drops it
            // and ends in Scan.
            await managerBase.SafeDisconnectAsync(Vocom2Registry.PreferredDevice, true);

            Assert.Null(radio.CurrentConnection);
            Assert.Equal(new[] { VapState.AutoConnect, VapState.Connected, VapState.Scan }, states.ToArray());
            // The profile went with the connection.
            Assert.False(radio.Connect(Ssid));
        }

        [Fact]
        public void AccessPointNamesAndKeysFollowTheRules()
        {
            Assert.Equal(new PreferredDevice(7150001, "", "").DefaultSsid, VocomAccessPointHelper.BuildDefaultVocomApSsid(7150001));
            Assert.True(VocomAccessPointHelper.IsDefaultVocomApSsid(Ssid));
            // A leading zero, too many digits or null is not the default form.
            Assert.False(VocomAccessPointHelper.IsDefaultVocomApSsid("VOCOM2-07150001"));
            Assert.False(VocomAccessPointHelper.IsDefaultVocomApSsid("VOCOM2-99999999999"));
            Assert.False(VocomAccessPointHelper.IsDefaultVocomApSsid(null));

            // Even the largest serial number gives a protected name within the device name limits,
            // and for 7150001 it is not in the default form.
            string protectedSsid = VocomAccessPointHelper.BuildProtectedVocomApSsid(int.MaxValue);
            Assert.InRange(protectedSsid.Length, Limits.DeviceName.MinLength, Limits.DeviceName.MaxLength);
            Assert.False(VocomAccessPointHelper.IsDefaultVocomApSsid(VocomAccessPointHelper.BuildProtectedVocomApSsid(7150001)));

            // The key stays within the key length limits and uses only printable ASCII from ! to
            // ~, and two calls give different keys.
            string psk = VocomAccessPointHelper.GenerateProtectedVocomApPsk();
            Assert.InRange(psk.Length, Limits.WlanAPPSK.MinLength, Limits.WlanAPPSK.MaxLength);
            Assert.All(psk, c => Assert.InRange(c, '!', '~'));
            Assert.NotEqual(psk, VocomAccessPointHelper.GenerateProtectedVocomApPsk());
        }

        [Fact]
        public void WirelessNetworksShowTheirSecurityAndConnection()
        {
            // Lab uses WPA and an empty key; after connecting, it is the only network shown as
            // connected.
            Radio("Office;80;RSNA_PSK;secret", "Lab;40;WPA");
            WlanInterface radio = new WlanClient().Interfaces.Single();
            radio.SetProfile("Lab", "");
            radio.Connect("Lab");

            List<NetworkData> networks = new NetworkInfos().GetAllWirelessNetworks();

            Assert.Equal(new[] { "Office", "Lab" }, networks.Select(item => item.NetworkSSID));
            Assert.Equal(new[] { e_DOT11_AUTH_ALGORITHM.RSNA_PSK, e_DOT11_AUTH_ALGORITHM.WPA }, networks.Select(item => item.AuthAlgorithm).ToArray());
            Assert.Equal(new[] { false, true }, networks.Select(item => item.IsConnected));

            // Without the file variable no wireless client is available: the list is null and the
            // manager reports itself unavailable.
            Environment.SetEnvironmentVariable(WlanClient.NetworksFileVariable, null);
            Assert.Null(new NetworkInfos().GetAllWirelessNetworks());
            Assert.False(VocomAccessPointManager.IsAvailable);
        }

        [Fact]
        public void CountryCodesAreListedByNumber()
        {
            // Numeric country codes map to country names, for example 276 to Germany.
            Assert.Contains(new KeyValuePair<string, string>("276", "Germany"), WiFiCountryCodes.WiFiCountryCodeList);
        }
    }
}
