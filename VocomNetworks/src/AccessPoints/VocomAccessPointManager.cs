using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorreLor;
using LorreLor.Data;
using LorreLor.Settings;
using NativeWifi;

namespace VocomNetworks.AccessPoints
{
    public enum VapState
    {
        /// <summary>No adapter access point is connected; the radio is watched for them.</summary>
        Scan,
        /// <summary>The preferred adapter's access point is being connected.</summary>
        AutoConnect,
        /// <summary>An adapter access point is connected.</summary>
        Connected,
    }

    public class VocomAccessPointEventArgs : EventArgs
    {
        public VocomAccessPointEventArgs(VocomAccessPoint vocomAccessPoint) => VocomAccessPoint = vocomAccessPoint;

        public VocomAccessPoint VocomAccessPoint { get; }
    }

    public class VocomAccessPointManagerStateChangedEventArgs : EventArgs
    {
        public VocomAccessPointManagerStateChangedEventArgs(VapState newState) => NewState = newState;

        public VapState NewState { get; }
    }

    public interface IVocomAccessPointManagerBase
    {
        /// <summary>
        /// Disconnects the WLAN from the adapter's access point, and only from it; never throws.
        /// </summary>
        Task SafeDisconnectAsync(PreferredDevice preferredDevice, bool deleteProfile);

        /// <summary>
        /// Deletes the WLAN profile of the network; a missing profile is no error.
        /// </summary>
        void DeleteProfile(string ssid);
    }

    /// <summary>
    /// Finds the adapters' access points among the wireless networks, announces new ones and
    /// connects the preferred adapter's access point.
    /// </summary>
    public class VocomAccessPointManager : IVocomAccessPointManagerBase
    {
        private readonly Func<List<int>> connectedSerialNumbers;
        /// <summary>
        /// Serial numbers of the access points seen so far; each is announced at most once.
        /// </summary>
        private readonly HashSet<int> detectedSerialNumbers = new HashSet<int>();

        public VocomAccessPointManager() : this(null)
        {
        }

        /// <param name="connectedSerialNumbers">The adapters connected already; their access
        /// points are not announced as new.</param>
        public VocomAccessPointManager(Func<List<int>> connectedSerialNumbers)
        {
            this.connectedSerialNumbers = connectedSerialNumbers;
        }

        public event EventHandler<VocomAccessPointEventArgs> NewVocomAccessPointDetected;
        public event EventHandler<VocomAccessPointManagerStateChangedEventArgs> VocomAccessPointManagerStateChanged;

        /// <summary>
        /// Whether the PC has a WLAN interface.
        /// </summary>
        public static bool IsAvailable => new WlanClient().Interfaces.Length > 0;

        public VapState State { get; private set; } = VapState.Scan;

        /// <summary>
        /// True while a connect or disconnect is in progress; no scan should start then.
        /// </summary>
        public bool IsSuspended { get; private set; }

        public bool IsPreferredVocomAccessPointSet => Vocom2Registry.PreferredDevice.IsSet;

        /// <summary>
        /// The adapter access points found by the last processing of the networks.
        /// </summary>
        public List<VocomAccessPoint> VocomAccessPoints { get; private set; } = new List<VocomAccessPoint>();

        /// <summary>
        /// Lets the radio scan anew; <see cref="ProcessNetworksAndDiscoverVocoms"/> then sees the result.
        /// </summary>
        public Task ScanForNetworksAsync()
        {
            WlanInterface wlanInterface = VocomAccessPointHelper.GetWlanInterface();
            return wlanInterface == null ? Task.CompletedTask : Task.Run(() => wlanInterface.Scan());
        }

        /// <summary>
        /// Reads the adapter access points from the last scan, announces the new ones and, unless
        /// a connect is in progress, sets the state from the connection.
        /// </summary>
        public void ProcessNetworksAndDiscoverVocoms()
        {
            PreferredDevice preferredDevice = Vocom2Registry.PreferredDevice;
            List<VocomAccessPoint> accessPoints = ReadVocomAccessPoints(VocomAccessPointHelper.GetWlanInterface(), preferredDevice);
            VocomAccessPoints = accessPoints;

            List<int> connected = connectedSerialNumbers?.Invoke() ?? new List<int>();
            foreach (VocomAccessPoint accessPoint in accessPoints)
            {
                // The preferred adapter and adapters already connected are no news to the user.
                if (detectedSerialNumbers.Add(accessPoint.SerialNumber) && accessPoint.SerialNumber != preferredDevice.SerialNumber &&
                    !connected.Contains(accessPoint.SerialNumber))
                {
                    Logger.Info($"{accessPoint.SerialNumber} New access point <{accessPoint.Ssid}> detected");
                    NewVocomAccessPointDetected?.Invoke(this, new VocomAccessPointEventArgs(accessPoint));
                }
            }

            if (State != VapState.AutoConnect)
                SetState(accessPoints.Any(item => item.IsConnected) ? VapState.Connected : VapState.Scan);
        }

        /// <summary>
        /// Connects the preferred adapter's access point with its stored or common key, scanning
        /// for it first when the radio has not seen it. Nothing happens while an individual key
        /// is still required or the access point is connected already.
        /// </summary>
        public async Task AutoConnectPreferredVocom()
        {
            PreferredDevice preferredDevice = Vocom2Registry.PreferredDevice;
            string ssid = VocomAccessPointHelper.GetVocomApSsid(preferredDevice);
            string psk = VocomAccessPointHelper.GetVocomApPsk(preferredDevice);
            WlanInterface wlanInterface = VocomAccessPointHelper.GetWlanInterface();
            if (!preferredDevice.IsSet || psk == null || wlanInterface == null || IsSuspended)
                return;

            IsSuspended = true;
            try
            {
                if (wlanInterface.CurrentConnection != ssid)
                {
                    if (wlanInterface.GetAvailableNetworkList().All(item => item.Ssid != ssid))
                        await Task.Run(() => wlanInterface.Scan());
                    if (wlanInterface.GetAvailableNetworkList().All(item => item.Ssid != ssid))
                        return;

                    Logger.Info($"{preferredDevice.SerialNumber} Connecting to access point <{ssid}>...");
                    SetState(VapState.AutoConnect);
                    bool connected = await Task.Run(() =>
                    {
                        wlanInterface.SetProfile(ssid, psk);
                        return wlanInterface.Connect(ssid);
                    });
                    if (connected)
                        Vocom2Registry.PreferredWiFiAdapter = wlanInterface.InterfaceGuid;
                    else
                        Logger.Warning($"{preferredDevice.SerialNumber} Failed to connect to access point <{ssid}>!");
                }

                VocomAccessPoints = ReadVocomAccessPoints(wlanInterface, preferredDevice);
                SetState(VocomAccessPoints.Any(item => item.IsConnected) ? VapState.Connected : VapState.Scan);
            }
            catch (Exception e)
            {
                Logger.Exception($"{preferredDevice.SerialNumber} Connecting to access point <{ssid}> failed!", e);
                SetState(VapState.Scan);
            }
            finally
            {
                IsSuspended = false;
            }
        }

        async Task IVocomAccessPointManagerBase.SafeDisconnectAsync(PreferredDevice preferredDevice, bool deleteProfile)
        {
            bool wasSuspended = IsSuspended;
            IsSuspended = true;
            try
            {
                foreach (WlanInterface wlanInterface in new WlanClient().Interfaces)
                {
                    string ssid = wlanInterface.CurrentConnection;
                    if (!preferredDevice.IsSet || ssid == null || (ssid != preferredDevice.Ssid && ssid != preferredDevice.DefaultSsid))
                        continue;

                    Logger.Info($"{preferredDevice.SerialNumber} Disconnecting from access point <{ssid}>...");
                    await Task.Run(() =>
                    {
                        wlanInterface.Disconnect();
                        if (deleteProfile)
                            wlanInterface.DeleteProfile(ssid);
                    });
                }

                VocomAccessPoints = ReadVocomAccessPoints(VocomAccessPointHelper.GetWlanInterface(), Vocom2Registry.PreferredDevice);
                SetState(VocomAccessPoints.Any(item => item.IsConnected) ? VapState.Connected : VapState.Scan);
            }
            catch (Exception e)
            {
                Logger.Exception($"{preferredDevice.SerialNumber} Disconnecting failed!", e);
            }
            finally
            {
                IsSuspended = wasSuspended;
            }
        }

        void IVocomAccessPointManagerBase.DeleteProfile(string ssid)
        {
            foreach (WlanInterface wlanInterface in new WlanClient().Interfaces)
            {
                if (wlanInterface.DeleteProfile(ssid))
                    Logger.Debug($"Profile <{ssid}> deleted");
            }
        }

        private static List<VocomAccessPoint> ReadVocomAccessPoints(WlanInterface wlanInterface, PreferredDevice preferredDevice) =>
            new VocomAccessPointList(wlanInterface).EnumerateVocomAccessPoints(preferredDevice).ToList();

        private void SetState(VapState newState)
        {
            if (State == newState)
                return;
            Logger.Debug($"{State} -> {newState}");
            State = newState;
            VocomAccessPointManagerStateChanged?.Invoke(this, new VocomAccessPointManagerStateChangedEventArgs(newState));
        }
    }
}
