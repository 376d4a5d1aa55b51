namespace VocomDevices.LocateDllApi.Constants
{
    /// <summary>
    /// Device state; REBOOT is 6 here, while LorreLor.Data.UpdateState uses 3 for Reboot.
    /// </summary>
    public enum StateEnum
    {
        Unknown = 0,
        IDLE = 1,
        UPDATE = 2,
        UPDATE2 = 3,
        DIAGNOSIS = 4,
        BOOTING = 5,
        REBOOT = 6
    }
}
