namespace VCIConfig
{
    public enum MenuId
    {
        /// <summary>
        /// Unknown = 0 is the default, and the visibility converter always hides it.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// No menu, e.g. the parent of a root menu.
        /// </summary>
        None = Unknown,
        Device = 1,
        Connection = 2,
        Status = 3,
        ConnectionTest = 4,
        AutoConnect = 5,
        ChannelsMapping = 6,
        FirmwareUpload = 7,
        LogConfiguration = 8,
        AdvancedDeviceDiagnostics = 9,
        ConnectivityCheck = 10
    }
}

namespace VCIConfig.ViewModel
{
    #region Enums
    // Contains supported validation methods.
    public enum WlanCertType
    {
        None,
        Server,
        Client,
    }

    /// <summary>
    /// Summary:
    /// The Pin-Colours
    /// </summary>
    public enum PinColor
    {
        /// <summary>
        /// Explicit values keep each colour's number fixed if members are reordered.
        /// </summary>
        Default = 0,
        /// <summary>
        /// An uncoloured pin.
        /// </summary>
        None = Default,
        DoIP = 1,
        J1708 = 2,
        ISO9141 = 3,
        CAN1 = 4,
        CAN2 = 5,
        OBD1 = 6,
        OBD8 = 7,
        OBD16 = 8,
        Off = 9
    }
    #endregion

    #region Delegates
    /// <summary>
    /// Summary:
    /// This Delegates will ne used for switching between the different Items in the Drawer List
    /// </summary>
    public delegate void DrawerItemDelegate(DrawerListItemViewModel item);
    #endregion
}
