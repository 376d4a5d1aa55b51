#region Usings
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using VocomDevices;
using LorreLor.Data;
using LorreLor.Installation;
using LorreLor.Settings;
#endregion

namespace TortaLin.ViewModel
{
	/// <summary>
	/// Drives automatic selection and connection of the preferred unit on two UI-thread timers.
	/// These are a 10 s access point scan and a 2 s connect check.
	/// </summary>
	internal class AutoConnectController : IDeviceAutoConnect, IShutdown
	{
		#region Constants

		private const int ScanForNetworksInterval = 1000*10; // Every 10s
		private const int AutoConnectCheckInterval = 1000*2; // Every 2s

		#endregion

		#region Read-only Fields

		private readonly VocomNetworks.AccessPoints.VocomAccessPointManager vocomAccessPointManager;

		#endregion


		#region Constructors

		public AutoConnectController(IDispatcher dispatcher, IDeviceList connectedDeviceList)
		{
			this.dispatcher = dispatcher;

			this.vocomAccessPointManager = new VocomNetworks.AccessPoints.VocomAccessPointManager(() => connectedDeviceList.AllDevices.Select(item => item.NumericSerialNumber).ToList());
			this.vocomAccessPointManager.VocomAccessPointManagerStateChanged += this.VocomAccessPointManager_VocomAccessPointManagerStateChanged;
			this.vocomAccessPointManager.NewVocomAccessPointDetected += this.VocomAccessPointManager_NewVocomAccessPointDetected;

			this.ScanForNetworksTimer.Tick += this.ScanForNetworks;
			this.ScanForNetworksTimer.Interval = ScanForNetworksInterval;

			this.AutoConnectTimer.Tick += this.ProcessNetworksAndAutoConnect;
			this.AutoConnectTimer.Interval = AutoConnectCheckInterval;
		}

		#endregion


		#region Public Events

		public event Action ClearNewVocomAccessPointDetected;
		public event Action<VocomNetworks.AccessPoints.VocomAccessPoint> NewVocomAccessPointDetected;

		public event Action ClearPreferredDeviceHasReturned;
		public event Action<Device> PreferredDeviceHasReturned;
		public event Action<Device> PreferredDeviceIsPaired;

		#endregion


		#region Private Fields

		private readonly IDispatcher dispatcher;
		private readonly Timer ScanForNetworksTimer = new Timer();
		private readonly Timer AutoConnectTimer = new Timer();
		/// <summary>
		/// Serial number seen on the previous AutoSelectPreferredDevice call, used to detect a
		/// change in the stored preferred device.
		/// </summary>
		private int m_iLastPreferredDeviceSN;
		/// <summary>
		/// Serial number waiting to become preferred once the unit shows up in a usable pairing
		/// state; 0 means none is pending.
		/// </summary>
		private int m_iAutoSetPreferredDevice;
		/// <summary>
		/// Remaining auto-pairing attempts. It is set to 10 when an idle preferred unit must be
		/// paired here, and cleared on success or when the unit is absent.
		/// </summary>
		private int m_iRetryAutoPairDevice;
		/// <summary>
		/// Keeps the configurator from being relaunched every 2 s while the same unit still needs
		/// an individual key.
		/// </summary>
		private bool m_bVciConfigRedStarted;

		#endregion


		#region Public Methods

		/// <summary>
		/// Start does nothing after Shutdown, because the timers cannot be restarted once shutdown
		/// has begun.
		/// </summary>
		public void Start()
		{
			if (!this.IsShuttingDown)
			{
				Logger.Debug("AutoConnectController starting up...");
				this.ScanForNetworksTimer.Start();
				this.AutoConnectTimer.Start();
			}
		}

		public bool IsShuttingDown { get; set; }

		/// <summary>
		/// This method must only be called once, as part of the overall application shutdown. Afterwards, nothing will work again.
		/// </summary>
		public void Shutdown()
		{
			Logger.Debug("AutoConnectController shutting down...");
			try
			{
				// The flag is set before the timers stop, so handlers already running see it in
				// their finally blocks and do not restart their timer.
				this.IsShuttingDown = true;
				this.ScanForNetworksTimer?.Stop();
				this.AutoConnectTimer?.Stop();
			}
			catch (Exception e)
			{
				Logger.Exception("AutoConnectController Shutdown() failed!", e);
			}
		}


		/// <summary>
		/// Called by the system tray pop-up, this method sets and immediately connects the given device.
		/// </summary>
		public void SetAndConnectPreferredDevice(int serialNumber)
		{
			// Do not use SelectPreferredDevice which is what the UI User actually does BECAUSE:
			// CAUTION: That sets the preferred device but does NOT immediately connect to it.
			// Therefore, instead, we imitate first setting the preferred device and then allowing the
			// system all the time needed to immediately discover and complete the connection (as was being
			// done when the user actually selected a preferred device!)
			this.SetPreferredDevice(serialNumber); // This basically imitates what happens on the UI as part of that method.
			// Runs one connect pass now instead of waiting up to 2 s for the timer. It is an async
			// void call, so it returns at its first await.
			this.ProcessNetworksAndAutoConnect(null, null); // No need to wait on this to complete (there is another mechanism for that already).
		}


		/// <summary>
		/// First, decide whether to autoselect the given preferred device, or to autoconnect to the one that is already set.
		/// After that, process the given devices as the primary Vocom among them (actually, if there are none, then it's just biding its time).
		/// </summary>
		public void AutoSelectPreferredDevice(IDeviceGate deviceGate, IObservableDeviceCollection deviceList, bool updateOnly)
		{
			if (!updateOnly)
			{
				// If a preferred device is ready to be selected, try to do it
				if (this.m_iAutoSetPreferredDevice > 0 && !this.vocomAccessPointManager.IsPreferredVocomAccessPointSet && Vocom2Registry.IsAutoConnectEnabled)
				{
					// A pending serial number is consumed only when its unit is in the list.
					// Otherwise it waits for a later call, unless something else clears it first.
					Device newPreferredDevice = deviceList?.FirstOrDefault(item => item.NumericSerialNumber == this.m_iAutoSetPreferredDevice);
					if (newPreferredDevice != null)
					{
						// Only actually set the preferred device if it is pair state ready or connected (this is around for a good reason; do not change)
						if (newPreferredDevice.PairingState == PairingType.Idle || newPreferredDevice.PairingState == PairingType.Pair)
						{
							// SetPreferredDevice also clears the pending serial number, so the
							// reset on the next line is redundant in this branch.
							this.SetPreferredDevice(this.m_iAutoSetPreferredDevice);
						}
						else
						{
							Logger.Debug($"### SetPreferred SKIPPED due to state: {newPreferredDevice.PairingState}");
						}

						this.m_iAutoSetPreferredDevice = 0;
					}
				}
				// In all other cases, try to find a VOCOM to connect to from the existing devices
				else if (this.vocomAccessPointManager.State != VocomNetworks.AccessPoints.VapState.AutoConnect && Vocom2Registry.IsAutoConnectEnabled)
				{
					// Get the first wired device that is paired, and make it the preferred device
					Device firstDevice = deviceList.AddedItems.FirstOrDefault(item => item.ConnectionType == ConnectionType.Wired && item.IsPaired);
					if (firstDevice != null)
					{
						this.SetPreferredDevice(firstDevice.NumericSerialNumber);
					}
				}
			}

			// Actually select the stored preferred device
			var preferredDevice = Vocom2Registry.PreferredDevice; // we always operate on one preferred device serial number from now on
			var device = deviceList?.FirstOrDefault(x => x.NumericSerialNumber == preferredDevice.SerialNumber);
			// deviceList is dereferenced here without a null guard. A null list survives the
			// lookup above but throws at this point.
			if (preferredDevice.IsSet && deviceList.RemovedItems.Any(x => x.NumericSerialNumber == preferredDevice.SerialNumber))
			{
				// The preferred device has been removed
				this.ClearPreferredDeviceHasReturned?.Invoke();
			}

			if (device != null)
			{
				bool deviceSerialNumberChanged = this.m_iLastPreferredDeviceSN != preferredDevice.SerialNumber;
				bool deviceHasReturned = preferredDevice.IsSet && deviceList.AddedItems.Any(x => x.NumericSerialNumber == preferredDevice.SerialNumber);
				// Pairing logic runs only on the first pass after the preferred serial number
				// changes, or when the unit reappears. Other passes only continue a pending retry.
				if (deviceSerialNumberChanged || deviceHasReturned)
				{
					this.m_iRetryAutoPairDevice = 0;
					if (Vocom2Registry.IsAutoConnectEnabled)
					{
						switch (device.PairingState)
						{
							case PairingType.Pair:
							{
								Logger.Debug($"{device.SerialNumber} is already paired to this PC");
								if (deviceHasReturned)
								{
									this.PreferredDeviceHasReturned?.Invoke(device);
								}

								this.PreferredDeviceIsPaired?.Invoke(device);
								break;
							}
							case PairingType.PairForeign:
							{
								Logger.Warning($"{device.SerialNumber} paired to another PC!");
								break;
							}
							case PairingType.Idle:
							{
								if (!Vocom2Registry.IsPreferredDeviceAPProtectionEnabled)
								{
									Logger.Debug($"PreferredDeviceAPProtection is DISABLED; falling back to auto-pairing");
									Logger.Debug($"{device.SerialNumber} will automatically be paired by VOCOM Monitor");
									// This arms up to 10 PairDevice attempts, one for each
									// subsequent non-update call while the unit stays present.
									this.m_iRetryAutoPairDevice = 10;
								}
								else
								{
									Logger.Debug($"{device.SerialNumber} will be paired by VOCOM Configurator");
								}

								break;
							}
							default:
							{
								Logger.Debug($"{device.SerialNumber} is in invalid pairing state: {device.PairingState}");
								break;
							}
						}
					}

					if (!updateOnly)
					{
						if (Vocom2Registry.IsPreferredDeviceAPProtectionEnabled && !preferredDevice.IsEmpty && !preferredDevice.IsProtectedVocomAP)
						{
							// Do not start VOCOM Configurator when protection unset or preferred device is unprotected with individual key.
							if (device.PairingState == PairingType.Idle || device.PairingState == PairingType.Pair)
							{
								Logger.Debug("Starting VOCOM Configurator...");
								// Launched off the UI thread so that starting or showing the
								// configurator does not block this pass.
								Task.Run(() => VocomConfigurator.StartOrShow());
							}
						}
					}
				}

				// Special retry if APP is disabled
				if (!updateOnly && !Vocom2Registry.IsPreferredDeviceAPProtectionEnabled && this.m_iRetryAutoPairDevice > 0)
				{
					Logger.Debug($"PreferredDeviceAPProtection is DISABLED; falling back to auto-pairing");
					// The counter is decremented before the attempt, so the 10th failure ends
					// retrying without another log line.
					this.m_iRetryAutoPairDevice--;
					Logger.Debug("Perform auto-pairing; Countdown: " + this.m_iRetryAutoPairDevice);
					if (deviceGate.PairDevice(device))
					{
						Logger.Info($"{device.SerialNumber} Device now is paired");
						this.m_iRetryAutoPairDevice = 0;
						this.PreferredDeviceIsPaired?.Invoke(device);
					}
					else
					{
						Logger.Warning("Failed to pair device " + device.SerialNumber + " !");
					}
				}
			}
			else
			{
				// No device, no auto-pairing possible
				if (this.m_iRetryAutoPairDevice != 0)
				{
					Logger.Debug("Skipping auto-pairing (no device)");
					this.m_iRetryAutoPairDevice = 0;
				}
			}

			// Remember the current stored Preferred SN for next time
			this.m_iLastPreferredDeviceSN = preferredDevice.SerialNumber;
		}

		#endregion


		/// <summary>
		/// An alternative option to Clear Preferred Device; since less complex than Reset (e.g. called AS WELL as Reset), 
		/// because it executes a sequence of two operations that are just one operation for Clear Preferred Device.
		/// Reset also fails to work if the device is not connected over USB; hence the use of this alternative method.
		/// </summary>
		public async Task ResetAndDisconnectPreferredDevice(IDeviceGate deviceGate, IObservableDeviceCollection deviceList)
		{
			PreferredDevice preferredDevice = Vocom2Registry.PreferredDevice;

			// Clearing the stored preferred device first stops the timers from reconnecting to it
			// while the reset and disconnect are in progress.
			this.SetPreferredDevice(0); // unset rules while we delete everything

			// The copy captured before clearing is used here, so the old serial number and SSID
			// stay available.
			if (!preferredDevice.IsEmpty && (preferredDevice.IsProtectedVocomAP || preferredDevice.IsUnprotectedVocomAPWithIndividualPsk))
			{
				Device device = deviceList.FirstOrDefault(item => item.NumericSerialNumber == preferredDevice.SerialNumber);
				// Factory reset and reboot go over USB only. A wireless-only unit just has its
				// profile deleted.
				if (device != null && device.ConnectionType == ConnectionType.Wired) // only reset devices connected over USB!
				{
					Logger.Info($"{device.SerialNumber} is reset...", "ResetAndDisconnectPreferredDevice");
					if (!deviceGate.SetFactoryDefaults(device))
					{
						Logger.Warning($"{device.SerialNumber} failed to reset!", "ResetAndDisconnectPreferredDevice");
					}

					Logger.Info($"{device.SerialNumber} is rebooted...", "ResetAndDisconnectPreferredDevice");
					if (!deviceGate.Reboot(device))
					{
						Logger.Warning($"{device.SerialNumber} failed to reboot!", "ResetAndDisconnectPreferredDevice");
					}

					// DisconnectAsync will detect we do NOT have USB connection (because we asked for a reset) and will, therefore, disconnect UDP too (but not USB).
					// DisconnectAsync will delete the profile ONLY IF we needed to reset over UDP i.e. CONDITIONAL. See ReconnectToAccessPoint().
					await ((VocomNetworks.AccessPoints.IVocomAccessPointManagerBase)this.vocomAccessPointManager).SafeDisconnectAsync(preferredDevice, false);
				}

				// The following should NOT hurt even if the profile does not exist; otherwise we could skip DisconnectAsync and JUST call this.
				// Actually, we might as well remove all the remaining profiles in this manner (they show an error otherwise that no key exists; which is expected)
				((VocomNetworks.AccessPoints.IVocomAccessPointManagerBase)this.vocomAccessPointManager).DeleteProfile(preferredDevice.Ssid);
			}
		}


		#region Private Methods

		/// <summary>
		/// Setting the same serial number again leaves the stored value alone and does not relaunch
		/// the configurator. Any pending auto-selection is cancelled in both cases.
		/// </summary>
		private void SetPreferredDevice(int serialNumber)
		{
			// Only if an actual change is requested, we reset rule evaluations such as Reset, Reconnect
			if (Vocom2Registry.PreferredDevice.SerialNumber != serialNumber)
			{
				Vocom2Registry.SetPreferredDevice(serialNumber); // this also detects changes to SSID or PSK

				if (Vocom2Helper.HasIndividualPsk(serialNumber))
				{
					Logger.Debug("Starting VOCOM Configurator...");
					Task.Run(() => VocomConfigurator.StartOrShow());
				}
			}

			this.m_iAutoSetPreferredDevice = 0; // ensures it does not stay selected
		}


		/// <summary>
		/// Only a single request can be outstanding... Whether this is the best option is debatable.
		/// </summary>
		private void SelectAutoSetPreferredDevice(int serialNumber)
		{
			this.ClearNewVocomAccessPointDetected?.Invoke();
			// A later request overwrites an earlier one. Passing 0 cancels any pending request.
			this.m_iAutoSetPreferredDevice = serialNumber; // ensures it is selected at the right moment
		}


		/// <summary>
		/// See if there are any networks with access points that match what we need to see...
		/// A call to ScanForNetworksAsync() will only actually scan for networks if the state is VapState.Scan.
		/// </summary>
		private async void ScanForNetworks(object _objSender, EventArgs _eaEventArgs)
		{
			if (this.IsShuttingDown)
			{
				return;
			}

			// Do NOT start a new scan while we are in the middle of connecting (prevents ERROR 3590).
			if (this.vocomAccessPointManager.IsSuspended)
			{
				return;
			}

			// When the preferred device is set, do NOT show the preferred device dialog; since the preferred device will be connected to directly.
			if (Vocom2Registry.PreferredDevice.IsSet)
			{
				return;
			}

			// Wait for the design target scan to detect the desired VOCOM access point.
			if (this.vocomAccessPointManager.State != VocomNetworks.AccessPoints.VapState.Scan)
			{
				return;
			}

			try
			{
				// We bill the scan to the agent requesting it, i.e. block agent continuation until control returns here
				this.ScanForNetworksTimer.Stop();
				await this.vocomAccessPointManager.ScanForNetworksAsync();
			}
			finally
			{
				// Bill the scan to the back-end, i.e. delay this timer response until the current timed scan is complete, as intended
				if (!this.IsShuttingDown)
				{
					// The restart sits in finally so a failing scan does not stop scanning for
					// good, while shutdown still wins.
					this.ScanForNetworksTimer.Start();
				}
			}
		}


		/// <summary>
		/// Now that we know the device web service is responding, we can also wait on two other circumstances while we try to connect to the access point:
		/// a new preferred access point has appeared. Or the status has changed, e.g. after entering the passkey.
		/// </summary>
		private async void ProcessNetworksAndAutoConnect(object _objSender, EventArgs _eaEventArgs)
		{
			if (this.IsShuttingDown)
			{
				return;
			}

			// Do NOT start a new scan while we are in the middle of connecting (prevents ERROR 3590).
			if (this.vocomAccessPointManager.IsSuspended)
			{
				return;
			}

			try
			{
				// Stopped for the whole pass, including the awaited connect, so passes never
				// overlap. SetAndConnectPreferredDevice can still start a second pass directly.
				this.AutoConnectTimer.Stop();
				this.vocomAccessPointManager.ProcessNetworksAndDiscoverVocoms();

				// Then, after all state gets updated, monitor the preferred device for changes
				var preferredDevice = Vocom2Registry.PreferredDevice;
				if (preferredDevice.IsSet)
				{
					// For a preferred device that is not a known device yet, then start AND invoke VOCOM Configurator
					// Else, perform an automatic scan/connection operation:
					if (preferredDevice.IsIndividualPskRequired && this.vocomAccessPointManager.VocomAccessPoints.Any(item => item.SerialNumber == preferredDevice.SerialNumber))
					{
						if (!this.m_bVciConfigRedStarted)
						{
							this.m_bVciConfigRedStarted = true;
							Logger.Debug("Starting VOCOM Configurator...");
							Task.Run(() => VocomConfigurator.StartOrShow());
						}
					}
					else
					{
						// The latch is released once the key requirement no longer applies or the
						// access point disappears, so the configurator can open again later.
						this.m_bVciConfigRedStarted = false;
						await this.vocomAccessPointManager.AutoConnectPreferredVocom();
					}
				}
				else
				{
					this.m_bVciConfigRedStarted = false;
				}
			}
			finally
			{
				if (!this.IsShuttingDown)
				{
					this.AutoConnectTimer.Start();
				}
			}
		}


		private void VocomAccessPointManager_VocomAccessPointManagerStateChanged(object sender, VocomNetworks.AccessPoints.VocomAccessPointManagerStateChangedEventArgs e)
		{
			// Any state change cancels a pending auto-selection. Only a newly connected,
			// non-preferred access point queues a new one.
			this.SelectAutoSetPreferredDevice(0);

			if (e.NewState == VocomNetworks.AccessPoints.VapState.Connected && !this.vocomAccessPointManager.IsPreferredVocomAccessPointSet)
			{
				var accessPoint = this.vocomAccessPointManager.VocomAccessPoints.FirstOrDefault(item => item.IsConnected);
				if (accessPoint != null)
				{
					this.SelectAutoSetPreferredDevice(accessPoint.SerialNumber); // Connected access point is usually the newest peer on the network
				}
			}
			else if (e.NewState == VocomNetworks.AccessPoints.VapState.Scan && Vocom2Registry.PreferredDevice.IsEmpty)
			{
				// A SSID Has been disconnected... Start scan again right away.
				this.dispatcher.InvokeAsync(
					() =>
					{
						// Checked on the dispatcher because the timer is disabled while a scan is
						// running or after shutdown. This avoids starting a second scan alongside
						// it.
						if (this.ScanForNetworksTimer.Enabled)
						{
							this.ScanForNetworks(null, null);
						}

						return;
					});
			}
		}

		private void VocomAccessPointManager_NewVocomAccessPointDetected(object sender, VocomNetworks.AccessPoints.VocomAccessPointEventArgs e)
		{
			// A new preferred access point has appeared... No new preferred device has appeared at this point, yet.
			// This simply indicates that the preferred SSID state can move from nonexistent to existent.
			// Therefore, the following MIGHT simply NOT matter at all.
			this.NewVocomAccessPointDetected?.Invoke(e?.VocomAccessPoint);
		}

		#endregion
	}
}
