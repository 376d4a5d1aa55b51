using System;
using System.Collections.Generic;
using System.Linq;
using VocomDevices.LocateDllApi.Constants;
using VocomDevices.LocateDllApi.Structures;
using VocomViewModel;

namespace VCIConfig.ViewModel
{
    /// <summary>
    /// One row of the channel mapping page: a section of the locate library's mapping with the mode
    /// and device chosen for it. It starts on the stored values and counts as changed while the
    /// choice differs from them.
    /// </summary>
    public class ChannelMappingItem : INotifyPropertyChangedDictionaryImpl
    {
        private readonly DeviceInformationModeEnum? storedMode;
        private readonly string storedDeviceParams;

        public uint SectionID { get; }

        public IReadOnlyList<ChannelMappingMode> Modes => ChannelMappingMode.All;

        public List<ChannelMappingDevice> Devices { get; }

        public ChannelMappingMode SelectedMode { get { return GetValue<ChannelMappingMode>(); } set { SetValue(value); } }

        public ChannelMappingDevice SelectedDevice { get { return GetValue<ChannelMappingDevice>(); } set { SetValue(value); } }

        /// <summary>
        /// The special devices have no name; the mapping then stores an empty one.
        /// </summary>
        [ControlledBy(nameof(SelectedDevice))]
        public string ApiDeviceName => SelectedDevice?.Name ?? string.Empty;

        /// <summary>
        /// A row is saved only with a mode and a device chosen; a stored mode the library does not
        /// know leaves it without one until the user picks.
        /// </summary>
        [ControlledBy(nameof(SelectedMode))]
        [ControlledBy(nameof(SelectedDevice))]
        public bool IsValid => SelectedMode != null && SelectedDevice != null;

        [ControlledBy(nameof(SelectedMode))]
        [ControlledBy(nameof(SelectedDevice))]
        public bool IsChanged => SelectedMode?.ApiMode != storedMode || SelectedDevice?.ApiDeviceParams != storedDeviceParams;

        public ChannelMappingItem(InitInformationItem apiItem, List<ChannelMappingDevice> devices)
        {
            SectionID = apiItem.SectionID;
            Devices = devices;

            // Names as the library writes them ("WIRELESS"), in any case; numbers outside the enum
            // are unknown.
            if (Enum.TryParse(apiItem.Mode, true, out DeviceInformationModeEnum mode) && Enum.IsDefined(typeof(DeviceInformationModeEnum), mode))
            {
                storedMode = mode;
            }

            storedDeviceParams = apiItem.Object;
            SelectedMode = Modes.FirstOrDefault(item => item.ApiMode == storedMode);
            SelectedDevice = devices.FirstOrDefault(item => item.ApiDeviceParams == storedDeviceParams);
        }
    }
}
