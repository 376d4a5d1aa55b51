namespace LorreLor.Data
{
    /// <summary>
    /// Adds the access point's channel and client limit (0 = unlimited).
    /// </summary>
    public class DeviceConfig1 : DeviceConfig
    {
        public byte WlanAPChannel { get; set; }
        public byte WlanAPMaxClients { get; set; }
    }
}
