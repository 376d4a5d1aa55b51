/*
 * Traffic states; the default zero value is Traffic, not NoTraffic.
 */
namespace VCIConfig.ViewModel
{
    public enum eTrafficState
    {
        Traffic = 0,
        NoTraffic = 1,
        Testing = 2
    }
}
