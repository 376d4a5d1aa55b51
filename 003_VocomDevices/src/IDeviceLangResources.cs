namespace VocomDevices
{
    /// <summary>
    /// The localized strings a Device shows; each program passes its own resources.
    /// </summary>
    public interface IDeviceLangResources
    {
        string Variant1Naming { get; }
        string Variant2Naming { get; }
        string Variant3Naming { get; }
        string ToolTipDeviceConnection { get; }
        string ToolTipDeviceState { get; }
        string PairingNotInfo { get; }
        string Paired { get; }
        string PairingIsOtherInfo { get; }
        string MsgNoDeviceAvailable { get; }
    }
}
