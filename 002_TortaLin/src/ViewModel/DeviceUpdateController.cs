using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreLor.Data;
using LorreLor.Settings;
using TortaLin.Controls;
using TortaLin.ViewModel.Data;
using VocomDevices;
using static TortaLin.Utils.LocalizationHelper;

namespace TortaLin.ViewModel
{
    /// <summary>
    /// Finds shown devices whose firmware differs from the installed package (registry Firmware
    /// Version) and updates them. A device counts as outdated once it has been seen idle with the
    /// other version FirmwareUpdateCheckConfirmationCount times in a row; it is then listed in the
    /// notification panel (when the modal notification is enabled) and, connected over USB and
    /// idle, updated with the package (registry Firmware File) while no other program holds the
    /// device lock. One update runs at a time, one attempt per device while the tray runs. A
    /// reminder hides the panel and holds back updates for its minutes.
    /// </summary>
    internal class DeviceUpdateController : IDeviceUpdate
    {
        /// <summary>
        /// How long the result stays in the progress form.
        /// </summary>
        private const int ResultDisplayTime = 3000;

        private readonly IDeviceGate deviceGate;
        private readonly VocomUpdateNotificationControl notification;
        private readonly UpdateProgressForm progressForm;
        /// <summary>
        /// The devices in the notification panel.
        /// </summary>
        private readonly ObservableCollection<VocomUpdateItem> updateItems = new ObservableCollection<VocomUpdateItem>();
        /// <summary>
        /// Outdated devices not confirmed yet, by serial number; UsbWaitIdleStateCounter counts the
        /// passes they were seen idle and outdated.
        /// </summary>
        private readonly Dictionary<string, VocomUpdateItem> candidates = new Dictionary<string, VocomUpdateItem>();
        private readonly HashSet<string> attemptedSerialNumbers = new HashSet<string>();
        private DateTime postponedUntil = DateTime.MinValue;

        public DeviceUpdateController(IDeviceGate deviceGate, VocomUpdateNotificationControl notification, UpdateProgressForm progressForm)
        {
            this.deviceGate = deviceGate;
            this.notification = notification;
            this.progressForm = progressForm;

            this.notification.SetObservedItems(updateItems);
            this.notification.ReminderButtonClicked += (sender, e) =>
            {
                postponedUntil = DateTime.Now.AddMinutes(e.Minutes);
                this.notification.HideNotification();
            };
        }

        public Device UpdatingDevice { get; private set; }

        public void Reset()
        {
            candidates.Clear();
            updateItems.Clear();
            attemptedSerialNumbers.Clear();
            notification.HideNotification();
        }

        public bool IsUpdating(Device dmDevice)
        {
            return dmDevice != null && IsUpdating(dmDevice.SerialNumber);
        }

        public bool IsUpdating(string serialNumber)
        {
            return UpdatingDevice != null && UpdatingDevice.SerialNumber == serialNumber;
        }

        public void TrySelectAndUpdateDevice(IEnumerable<Device> shownDeviceList, bool isDeviceLocked)
        {
            Device[] outdated = Vocom2Registry.IsFirmwareUpdateCheckEnabled ? shownDeviceList.Where(IsOutdated).ToArray() : new Device[0];
            foreach (string serialNumber in candidates.Keys.Where(key => outdated.All(device => device.SerialNumber != key)).ToArray())
            {
                candidates.Remove(serialNumber);
            }
            foreach (VocomUpdateItem item in updateItems.Where(item => !IsUpdating(item.SerialNumber) && outdated.All(device => device.SerialNumber != item.SerialNumber)).ToArray())
            {
                updateItems.Remove(item);
            }

            foreach (Device device in outdated.Where(IsIdle))
            {
                if (updateItems.Any(item => item.SerialNumber == device.SerialNumber))
                {
                    continue;
                }
                if (!candidates.TryGetValue(device.SerialNumber, out VocomUpdateItem candidate))
                {
                    candidate = new VocomUpdateItem(device.SerialNumber, device.Variant, device.ConnectionType);
                    candidates.Add(device.SerialNumber, candidate);
                }
                if (++candidate.UsbWaitIdleStateCounter >= Vocom2Registry.FirmwareUpdateCheckConfirmationCount)
                {
                    candidates.Remove(device.SerialNumber);
                    updateItems.Add(candidate);
                }
            }

            bool isPostponed = DateTime.Now < postponedUntil;
            if (updateItems.Count > 0 && !isPostponed && Vocom2Registry.IsModalFirmwareUpdateNotificationEnabled)
            {
                notification.ShowNotification();
            }
            else
            {
                notification.HideNotification();
            }

            if (UpdatingDevice == null && !isPostponed && !isDeviceLocked)
            {
                Device device = outdated.FirstOrDefault(item => item.ConnectionType == ConnectionType.Wired && IsIdle(item) &&
                                                                updateItems.Any(updateItem => updateItem.SerialNumber == item.SerialNumber));
                if (device != null && File.Exists(Vocom2Registry.FirmwareFile))
                {
                    RunUpdate(device, Vocom2Registry.FirmwareFile);
                }
            }
        }

        private bool IsOutdated(Device device)
        {
            return !attemptedSerialNumbers.Contains(device.SerialNumber) && !string.IsNullOrEmpty(Vocom2Registry.FirmwareVersion) &&
                   !string.IsNullOrEmpty(device.PackageVersion) && !Vocom2Registry.IsFirmwareVersionEqual(device.PackageVersion);
        }

        private static bool IsIdle(Device device)
        {
            return device.State == State.Idle && !device.IsTransient;
        }

        /// <summary>
        /// Runs on the UI thread up to the update, which runs on a pool thread and reports into the
        /// progress form from there; the result is shown for a while before the form closes.
        /// </summary>
        private async void RunUpdate(Device device, string package)
        {
            UpdatingDevice = device;
            attemptedSerialNumbers.Add(device.SerialNumber);
            Logger.Info($"{device.SerialNumber} Updating with {package}...");

            bool started = false;
            var updateProgress = new UpdateItem2();
            updateProgress.ProgressChanged += (sender, e) =>
            {
                switch (updateProgress.State)
                {
                    case UpdateState.Upload:
                        started = true;
                        progressForm.UpdateProgressLabel(LanguageResources.ProgressFirmware + Environment.NewLine + string.Format(LanguageResources.UploadFile, Path.GetFileName(package)));
                        progressForm.UpdateProgressValue(updateProgress.Progress);
                        break;
                    case UpdateState.Update:
                        started = true;
                        progressForm.UpdateProgressLabel(LanguageResources.UPDATE);
                        progressForm.UpdateProgressValue(updateProgress.Progress);
                        break;
                    case UpdateState.Reboot:
                        started = true;
                        progressForm.UpdateProgressLabel(LanguageResources.ProgressReboot);
                        progressForm.ChangeProgressStyle(ProgressBarStyle.Marquee);
                        break;
                }
            };

            progressForm.Text = device.Name;
            progressForm.ChangeProgressStyle(ProgressBarStyle.Continuous);
            progressForm.UpdateProgressValue(0);
            progressForm.UpdateProgressLabel(LanguageResources.ProgressFirmware);
            progressForm.Show();

            bool succeeded = await Task.Run(() => deviceGate.RunDeviceUpdate2(device, package, updateProgress));
            Logger.Info($"{device.SerialNumber} Update {(succeeded ? "done" : "failed")}: {updateProgress.Result}");

            progressForm.ChangeProgressStyle(ProgressBarStyle.Continuous);
            progressForm.UpdateProgressValue(succeeded ? 100 : 0);
            progressForm.UpdateProgressLabel(succeeded ? LanguageResources.FirmwareUpdateSucceed
                                             : started ? LanguageResources.FirmwareUpdateFailed : LanguageResources.MessageBox_Error_FirmwareUpdateStart);
            UpdatingDevice = null;

            await Task.Delay(ResultDisplayTime);
            // A later update may have taken the form meanwhile.
            if (UpdatingDevice == null)
            {
                progressForm.CloseProgress();
            }
        }
    }
}
