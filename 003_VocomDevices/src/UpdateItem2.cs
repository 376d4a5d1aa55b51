using System;
using LorreLor;
using LorreLor.Data;

namespace VocomDevices
{
    /// <summary>
    /// Receives the progress of Vocom2DeviceGate.RunDeviceUpdate2: after every poll the stage,
    /// its percentage and the result (InProgress while the update runs). ProgressChanged is raised
    /// on the thread that runs the update.
    /// </summary>
    public class UpdateItem2
    {
        public UpdateState State { get; private set; } = UpdateState.Unknown;
        public int Progress { get; private set; }
        public ConfigApiResult Result { get; private set; } = ConfigApiResult.InProgress;

        public event EventHandler ProgressChanged;

        internal void Report(UpdateState state, int progress, ConfigApiResult result)
        {
            State = state;
            Progress = progress;
            Result = result;
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
