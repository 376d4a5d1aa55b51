using System;

namespace LorreLor.Data
{
    /// <summary>
    /// The settings an adapter keeps: its name and its wireless setup, either as a client of an
    /// infrastructure network (WlanInfra*) or as its own access point (WlanAP*). The gate always
    /// hands out a <see cref="DeviceConfig1"/>.
    /// </summary>
    public class DeviceConfig : ICloneable
    {
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
        public WlanType WlanType { get; set; }

        /// <summary>
        /// The host identifier of the factory wireless mode, or "OFF".
        /// </summary>
        public string FactoryWirelessMode { get; set; }

        public string WlanInfraSSID { get; set; }
        public WlanAuthType WlanInfraAuthType { get; set; }
        public WlanEncryption WlanInfraEncryption { get; set; }
        public string WlanInfraUserName { get; set; }
        public string WlanInfraUserPassword { get; set; }
        public string WlanInfraPSK { get; set; }
        public string WlanInfraIP { get; set; }
        public string WlanInfraNetmask { get; set; }
        public string WlanInfraGateway { get; set; }
        public string WlanInfraNameserverIP { get; set; }
        public string WlanInfraIP6 { get; set; }
        public string WlanInfraSubPrefixLength6 { get; set; }
        /// <summary>
        /// Comma-separated channel numbers.
        /// </summary>
        public string WlanInfraAllowedChannels { get; set; }
        public byte WlanInfraRoamingThreshold { get; set; }

        public string WlanAPSSID { get; set; }
        public string WlanAPPSK { get; set; }
        public WlanEncryption WlanAPEncryption { get; set; }
        public bool WlanAPBroadcastSSID { get; set; }
        public string WlanAPOwnIP { get; set; }
        public string WlanAPNetmask { get; set; }
        public bool WlanAPDHCPServer { get; set; }
        public string WlanAPDHCPServerRangeBegin { get; set; }
        public string WlanAPDHCPServerRangeEnd { get; set; }

        /// <summary>
        /// Every member is a value or a string, so a member-wise copy is a full copy, and it keeps
        /// the runtime type.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
