/*
 * Contract for a disposable configuration page: it takes and saves a DeviceConfigurationItem,
 * reports validity and commit success, and exposes a DataChanged event.
 */
using System;
using VocomDevices;

namespace VCIConfig.UserControls
{
    public interface IConfigPage : IDisposable
    {
        event Action DataChanged;

        FrameworkMaster Master { get; }

        WLANConfiguration OuterLayer { get; }

        void UpdateState(DeviceConfigurationItem deviceConfiguration);

        void UpdateData(DeviceConfigurationItem deviceConfiguration);

        bool CommitData();

        int SaveData(DeviceConfigurationItem deviceConfiguration);

        bool IsValid { get; }
    }
}
