namespace LorreLor
{
    /// <summary>
    /// Result of a call into the adapter's locate library: 0 is success and every other value is
    /// a distinct failure.
    /// </summary>
    public enum LocateApiResult
    {
        Ok = 0,
        Vocom2Ok = Ok,
        Error = 1,
        UpdateInProgress = 2,
        DeviceNotFound = 3,
        DeviceNotConnected = 4,
        DeviceIsLocked = 5,
        DeviceNotLocked = 6,
        BufferToSmall = 7,
        ModuleVersionUnknown = 8,
        FunctionNotSupported = 9
    }
}
