/*
 * Device connection kinds; the default zero value is Unknown.
 */
namespace VocomDevices.LocateDllApi.Constants
{
    public enum ConnectionEnum
    {
        Unknown = 0,
        Infra = 1,
        AP = 2,
        Direct = 3,
        USB = 4,
    }
}
