/*
 * Turns the tray's notices into toasts, and turns a click on a new-access-point toast back into a
 * device choice. Each such toast carries a tag made of a fixed prefix followed by the access
 * point's serial number. The click handler, subscribed in the constructor, reads the number back
 * out of the tag and raises PreferredDeviceSelected with it. Clearing passes only the prefix to
 * the toaster. Status, connection and quality notices use the toaster's plain message call, which
 * has no button.
 */
using System;
using System.Windows.Forms;
using LorreLor.Settings;
using TortaLin.Utils;
using TortaLin.ViewModel.Data;
using VocomDevices;
using VocomNetworks.AccessPoints;
using static TortaLin.Utils.LocalizationHelper;

namespace TortaLin.ViewModel
{
    /// <summary>
    /// Shows the tray's notices through the toaster. A new access point is offered with a CONNECT
    /// button; its toast is tagged with the serial number, which a click hands on as the chosen
    /// preferred device.
    /// </summary>
    internal class DeviceToast : IDeviceToast
    {
        /// <summary>
        /// Everything after this prefix in a tag is the serial number: a click on the toast tagged
        /// "NewVocomAccessPoint:1234" raises PreferredDeviceSelected with 1234.
        /// </summary>
        private const string NewVocomAccessPointTag = "NewVocomAccessPoint:";

        private readonly IToaster toaster;

        public event Action<int> PreferredDeviceSelected;

        public DeviceToast(IToaster toaster)
        {
            this.toaster = toaster;
            this.toaster.ToastButtonClicked += Toaster_ToastButtonClicked;
        }

        /// <summary>
        /// Only while push notifications are enabled (the configurator's auto-connect settings).
        /// </summary>
        public void ShowNewVocomAccessPointDetected(VocomAccessPoint vocomAccessPoint)
        {
            if (vocomAccessPoint == null || !Vocom2Registry.IsPushNotificationEnabled)
            {
                return;
            }

            toaster.ShowInteractiveMessage(ToolTipIcon.Info, Vocom2Helper.GetVariantBySN(vocomAccessPoint.SerialNumber), LanguageResources.AppName,
                string.Format(LanguageResources.ToastText_NewDeviceFound, vocomAccessPoint.Ssid), LanguageResources.ToastButton_Connect,
                NewVocomAccessPointTag + vocomAccessPoint.SerialNumber);
        }

        public void ClearNewVocomAccessPointDetected()
        {
            toaster.RemoveInteractiveMessages(NewVocomAccessPointTag);
        }

        public void ShowConnected(Device dmPreferredDevice)
        {
            toaster.ShowMessage(ToolTipIcon.Info, dmPreferredDevice.Variant, dmPreferredDevice.Name, LanguageResources.ToastText_DeviceConnected, true);
        }

        public void ShowStatusMessage(Device dmDevice)
        {
            // The message has two lines: the serial number, filled into its format resource, and
            // then the text for the device's current state.
            string message = string.Format(LanguageResources.BalloonText_SerialNumber, dmDevice.SerialNumber) + Environment.NewLine + LanguageResources.GetState(dmDevice.State);
            toaster.ShowMessage(ToolTipIcon.Info, dmDevice.Variant, dmDevice.Name, message, true);
        }

        public void ShowErrorMessage(QualityNotificationData qualityNotification, bool autoDismiss = false)
        {
            toaster.ShowMessage(qualityNotification.Icon, qualityNotification.Variant, qualityNotification.DeviceName, qualityNotification.Message, autoDismiss);
        }

        private void Toaster_ToastButtonClicked(object sender, ToastButtonClickedEventArgs e)
        {
            // A null tag, a tag without the prefix, or a tag whose remainder does not parse as an
            // int is ignored, so no other button raises PreferredDeviceSelected.
            if (e.Tag != null && e.Tag.StartsWith(NewVocomAccessPointTag) && int.TryParse(e.Tag.Substring(NewVocomAccessPointTag.Length), out int serialNumber))
            {
                PreferredDeviceSelected?.Invoke(serialNumber);
            }
        }
    }
}
