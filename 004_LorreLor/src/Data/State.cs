namespace LorreLor.Data
{
    /// <summary>
    /// Operating state of an adapter, as its status message names it (IDLE, UPDATE, UPDATE2,
    /// DIAGNOSIS, BOOTING; REBOOT is set while the program reboots it). The other names are the
    /// spellings the screens use for the same states.
    /// </summary>
    public enum State
    {
        UNKNOWN = 0,
        Unknown = UNKNOWN,

        /// <summary>
        /// Ready for work.
        /// </summary>
        IDLE = 1,
        Idle = IDLE,
        eIdle = IDLE,
        READY = IDLE,
        DEVICE = IDLE,
        Connected = IDLE,
        Running = IDLE,

        /// <summary>
        /// Installing a firmware update (first stage); seen while it reboots after an upload.
        /// </summary>
        UPDATE = 2,
        Update = UPDATE,
        RebootUpdating = UPDATE,

        /// <summary>
        /// Second update stage.
        /// </summary>
        UPDATE2 = 3,
        Update2 = UPDATE2,
        RebootUpdating2 = UPDATE2,

        /// <summary>
        /// A diagnosis program works with the adapter.
        /// </summary>
        DIAGNOSIS = 4,
        Diagnose = DIAGNOSIS,
        Diagnostic = DIAGNOSIS,
        ProgramMode = DIAGNOSIS,

        BOOTING = 5,
        Boot = BOOTING,
        Booting = BOOTING,
        RebootUpdatingCryptoC = BOOTING,

        REBOOT = 6,
        Reboot = REBOOT
    }
}
