/*
 * Device information object selectors; the default zero value is NO, not ANY.
 */
namespace VocomDevices.LocateDllApi.Constants
{
    public enum DeviceInformationObjectEnum
    {
        NO = 0, ANY = 1, SNDevice = 2, SNOtherDevice = 3
    }
}
