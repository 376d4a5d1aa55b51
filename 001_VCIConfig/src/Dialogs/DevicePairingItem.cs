/*
 * Holds one device's name, serial number, tester name and pairing flag for data binding. The
 * auto-properties raise no change events themselves, so a caller sets them and then calls
 * NotifyChangedState to refresh every bound field at once.
 */
using Generics.Utils;
using VocomViewModel;
using System.Windows;
using System.Windows.Controls;
using VCIConfig;
using VCIConfig.LangResources;

namespace VCIConfig.Dialogs
{
    public class DevicePairingItem : INotifyPropertyChangedImpl
    {
        public string DeviceName { get; set; } = "Unknown";
        public string SerialNumber { get; set; } = "00000000";
        public string TesterName    { get; set; } = string.Empty;

        public DevicePairingItem()
        {
        }

        public bool IsPair { get; set; }

        public void NotifyChangedState()
        {
            this.NotifyPropertyChanged(nameof(this.DeviceName));
            this.NotifyPropertyChanged(nameof(this.SerialNumber));
            this.NotifyPropertyChanged(nameof(this.TesterName));
            this.NotifyPropertyChanged(nameof(this.IsPair));
        }
    }

}
