using System.Windows.Forms;
using LorreLor.Data;
using static TortaLin.Utils.LocalizationHelper;

namespace TortaLin.ViewModel.Data
{
    /// <summary>
    /// A battery or WLAN quality notice for one device, raised by the monitor and shown as a toast.
    /// An error and a warning differ in icon and text.
    /// </summary>
    public class QualityNotificationData
    {
        public QualityNotificationData(string deviceName, Variant variant, bool isWlan, bool isError)
        {
            DeviceName = deviceName;
            Variant = variant;
            IsWlan = isWlan;
            IsError = isError;
        }

        public string DeviceName { get; }
        public Variant Variant { get; }
        public bool IsWlan { get; }
        public bool IsError { get; }

        public ToolTipIcon Icon => IsError ? ToolTipIcon.Error : ToolTipIcon.Warning;

        /// <summary>
        /// In the current language.
        /// </summary>
        public string Message => IsWlan
            ? (IsError ? LanguageResources.Error_WlanLevel : LanguageResources.Warning_WlanLevel)
            : (IsError ? LanguageResources.Error_BatteryLevel : LanguageResources.Warning_BatteryLevel);
    }
}
