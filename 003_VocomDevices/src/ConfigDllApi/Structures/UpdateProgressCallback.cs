namespace VocomDevices.ConfigDllApi.Structures
{
    /* Callback to get update progress status */
    public delegate bool UpdateProgressCallback(string text);
}
