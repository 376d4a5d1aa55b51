/*
 * Ignition states; the default zero value is NoSignal, not Off.
 */
namespace VCIConfig.ViewModel
{
    public enum eIgnitionState
    {
        NoSignal = 0,
        On = 1,
        Off = 2,
        Testing = 3
    }
}
