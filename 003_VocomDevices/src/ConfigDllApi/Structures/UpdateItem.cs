using System;
using LorreLor.Data;
using VocomDevices.ConfigDllApi.Constants;

namespace VocomDevices.ConfigDllApi.Structures
{
    /// <summary>
    /// Progress of one firmware update. RunUpdate hands mUpdateCallback to the library, which calls
    /// it with "STATE;PERCENT" while the update runs: STATE is an UpdateState name (Upload, Update,
    /// Reboot, Error), PERCENT 0..100 of that stage, e.g. "Upload;40". Result stays InProgress
    /// (200) until the stage Reboot is reached, which ends the update with SUCCESS (100), or Error,
    /// which ends it with ERROR. The callback answers false once the item is released, which asks
    /// the library to stop.
    /// </summary>
    public class UpdateItem
    {
        /// <summary>
        /// Kept here so the delegate lives as long as the library may call it.
        /// </summary>
        public UpdateProgressCallback mUpdateCallback;

        public string SerialNumber { get; private set; } = string.Empty;
        public int Progress { get; private set; }
        public UpdateState State { get; private set; } = UpdateState.Unknown;
        public int Result { get; private set; } = (int)LibraryErrorEnum.SUCCESS;

        private bool released;

        public UpdateItem()
        {
            mUpdateCallback = OnUpdateProgress;
        }

        /// <summary>
        /// Starts tracking a new update of the given device.
        /// </summary>
        public void Attach(string serialNumber)
        {
            lock (this)
            {
                SerialNumber = serialNumber ?? string.Empty;
                Progress = 0;
                State = UpdateState.Unknown;
                Result = (int)LibraryErrorEnum.UPDATE_STARTED;
                released = false;
            }
        }

        public void Release()
        {
            lock (this)
            {
                released = true;
            }
        }

        private bool OnUpdateProgress(string text)
        {
            lock (this)
            {
                if (released) return false;

                string[] parts = (text ?? string.Empty).Split(';');
                if (parts.Length == 2
                    && Enum.TryParse(parts[0].Trim(), true, out UpdateState state)
                    && int.TryParse(parts[1].Trim(), out int percent))
                {
                    State = state;
                    Progress = Math.Max(0, Math.Min(100, percent));
                    if (state == UpdateState.Reboot)
                    {
                        Result = (int)LibraryErrorEnum.SUCCESS;
                    }
                    else if (state == UpdateState.Error)
                    {
                        Result = (int)LibraryErrorEnum.ERROR;
                    }
                }
                return true;
            }
        }
    }
}
