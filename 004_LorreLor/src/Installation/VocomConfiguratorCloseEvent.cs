using System;
using System.Threading;

namespace LorreLor.Installation
{
    /// <summary>
    /// A named event that another process (the installer) sets to make the configurator close.
    /// </summary>
    public sealed class VocomConfiguratorCloseEvent
    {
        private readonly EventWaitHandle handle;

        private VocomConfiguratorCloseEvent(EventWaitHandle handle)
        {
            this.handle = handle;
        }

        /// <summary>
        /// Manual reset, so every instance waiting on it sees the signal.
        /// </summary>
        public static VocomConfiguratorCloseEvent CreateOrOpen(string name) =>
            new VocomConfiguratorCloseEvent(new EventWaitHandle(false, EventResetMode.ManualReset, name));

        /// <summary>
        /// Runs onSignal once, on a background thread, when the event is set.
        /// </summary>
        public void StartWaitThread(Action onSignal)
        {
            new Thread(() =>
            {
                handle.WaitOne();
                onSignal();
            })
            { IsBackground = true, Name = nameof(VocomConfiguratorCloseEvent) }.Start();
        }
    }
}
