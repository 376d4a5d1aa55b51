namespace LorreLor.Data
{
    /// <summary>
    /// Adapter hardware variant; 1..3 are the adapter generations (and name their images).
    /// </summary>
    public enum Variant
    {
        Unknown = 0,
        Tough = 1,
        Vocom1 = Tough,
        Vocom_1 = Tough,
        Light = 2,
        Vocom2 = Light,
        Vocom_2 = Light,
        Dongle = 3,
        Vocom3 = Dongle,
        Vocom_3 = Dongle,
        DoIP = 4,
        USBStick = 5
    }
}
