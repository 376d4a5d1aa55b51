/*
 * Device information modes; the default zero value is USB, not AUTO.
 */
namespace VocomDevices.LocateDllApi.Constants
{
    public enum DeviceInformationModeEnum
    {
        USB = 0, WIRELESS = 1, AUTO = 2
    }
}
