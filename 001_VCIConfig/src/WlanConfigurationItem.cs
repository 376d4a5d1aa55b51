/*
 * Holds one set of WLAN settings, covering client-side (Infra) and access-point (AP) values, as 28
 * properties whose values live in the base class's GetValue/SetValue store rather than in fields
 * declared here. Clear writes a fixed default into every property, and the parameterless
 * constructor relies on it. DeepCopy, the copy constructor and Clone all go through the same
 * property setters, and a null source falls back to Clear. Equals, GetHashCode and ToString each
 * walk the same 28 properties, so a new property has to be added to Clear, DeepCopy, Equals,
 * GetHashCode and ToString together.
 */
using Generics.Utils;
using VocomViewModel;
using System;
using System.Text;
using LorreLor.Data;

namespace VCIConfig
{
    /// <summary>
    /// Value equality comes from IEquatable plus the object overrides below, and cloning comes from
    /// ICloneable; because every property stays settable, both equality and hash code change
    /// whenever a property is set.
    /// </summary>
    public class WlanConfigurationItem : INotifyPropertyChangedDictionaryImpl, ICloneable, IEquatable<WlanConfigurationItem>
    {
        /* --- CONSTANTS --- */
        #region CONSTANTS

        public const int DefaultIPv6Prefix = 64;
        /// <summary>
        /// Reset value that Clear gives WlanInfraRoamingThreshold; changing it changes what every
        /// newly built or cleared item holds.
        /// </summary>
        public const int DefaultWlanInfraRoamingThreshold = 20;

        #endregion

        /* --- CONSTRUCTORS --- */
        #region CONSTRUCTORS

        public WlanConfigurationItem()
        {
            // Fills every property through its setter, so a fresh item compares, hashes and prints
            // the same as one that has been cleared.
            Clear();
        }

        public WlanConfigurationItem(WlanConfigurationItem presentConfiguration)
        {
            // Passing null gives the same state as the parameterless constructor, because DeepCopy
            // then calls Clear.
            DeepCopy(presentConfiguration);
        }

        #endregion

        /* --- PARAMETERS --- */
        #region PARAMETERS

        public int WLANType
        {
            // Holds the integer value of a WlanType member, with Clear setting WlanType.Off; as an
            // int it is compared and hashed as a plain number.
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        public string WLANCountryCode
        {
            get { return GetValue<string>(); }

            set { SetValue(value); }
        }

        public string WLANInfraFactoryWirelessMode
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string WLANInfraSSID
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Integer value of a WlanAuthType member, which Clear resets to WlanAuthType.None.
        /// </summary>
        public int WLANInfraSecurity
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        public string WLANInfraUserName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string WLANInfraPSK
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string WLANInfraUserPassword
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Integer value of a WlanEncryption member, which Clear resets to WlanEncryption.Unknown,
        /// as it does for WLANAPEncryption.
        /// </summary>
        public int WLANInfraEncryption
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Stored as text, and Clear puts the name of IPModeEnum.DHCP here, so code that reads it
        /// must handle that mode name as well as any other value callers assign; WLANInfraIPv6 is
        /// reset the same way.
        /// </summary>
        public string WLANInfraIPv4
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string WLANInfraIPv4Netmask
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string WLANInfraIPv4Gateway
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string WLANInfraDNS
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string WLANInfraIPv6
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// A string rather than an int, so equality and hashing compare its text; Clear resets it
        /// to empty.
        /// </summary>
        public string WLANInfraIPv6SubPrefixLength
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// One string, compared and hashed as whole text, so the same channels written in another
        /// order or with other spacing count as a different configuration.
        /// </summary>
        public string WLANInfraAllowedChannels
        {
            get { return GetValue<string>(); }

            set { SetValue(value); }
        }

        /// <summary>
        /// This is the only integer property whose default comes from a named constant, because
        /// Clear assigns DefaultWlanInfraRoamingThreshold.
        /// </summary>
        public int WlanInfraRoamingThreshold
        {
            get { return GetValue<int>(); }

            set { SetValue(value); }
        }

        public string WLANAPSSID
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool WLANAPBroadcastSSID
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string WLANAPPSK
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public int WLANAPEncryption
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Clear sets this to the fixed number 11, while WLANAPMaxClients is reset to zero.
        /// </summary>
        public int WLANAPChannel
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        public int WLANAPMaxClients
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        public string WLANAPIPv4
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string WLANAPIPv4Netmask
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Clear sets this to true, the only boolean whose default is true; WLANAPBroadcastSSID
        /// starts false.
        /// </summary>
        public bool WLANAPDHCP
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string WLANAPIPv4RangeBegin
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string WLANAPIPv4RangeEnd
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        #endregion

        /* --- OVERRIDES --- */
        #region OVERRIDES

        public object Clone()
        {
            // Builds the copy with the copy constructor, so the clone holds the same 28 values;
            // since each is an int, bool or immutable string, later changes to either item never
            // show up in the other.
            return new WlanConfigurationItem(this);
        }

        #endregion

        /* --- METHODS --- */
        #region METHODS

        public void DeepCopy(WlanConfigurationItem from)
        {
            // A null source resets this item to defaults instead of throwing.
            if(from == null)
            {
                Clear();
                return;
            }

            // Each value goes through its setter, so whatever SetValue does on assignment happens
            // once per property, in the same order Clear uses.
            WLANType = from.WLANType;
            WLANCountryCode = from.WLANCountryCode;
            WLANInfraFactoryWirelessMode = from.WLANInfraFactoryWirelessMode;
            WLANInfraSSID = from.WLANInfraSSID;
            WLANInfraSecurity = from.WLANInfraSecurity;
            WLANInfraUserName = from.WLANInfraUserName;
            WLANInfraPSK = from.WLANInfraPSK;
            WLANInfraUserPassword = from.WLANInfraUserPassword;
            WLANInfraEncryption = from.WLANInfraEncryption;
            WLANInfraIPv4 = from.WLANInfraIPv4;
            WLANInfraIPv4Netmask = from.WLANInfraIPv4Netmask;
            WLANInfraIPv4Gateway = from.WLANInfraIPv4Gateway;
            WLANInfraIPv6 = from.WLANInfraIPv6;
            WLANInfraIPv6SubPrefixLength = from.WLANInfraIPv6SubPrefixLength;
            WLANInfraDNS = from.WLANInfraDNS;
            WLANInfraAllowedChannels = from.WLANInfraAllowedChannels;
            WlanInfraRoamingThreshold = from.WlanInfraRoamingThreshold;
            WLANAPSSID = from.WLANAPSSID;
            WLANAPBroadcastSSID = from.WLANAPBroadcastSSID;
            WLANAPPSK = from.WLANAPPSK;
            WLANAPEncryption = from.WLANAPEncryption;
            WLANAPChannel = from.WLANAPChannel;
            WLANAPMaxClients = from.WLANAPMaxClients;
            WLANAPIPv4 = from.WLANAPIPv4;
            WLANAPIPv4Netmask = from.WLANAPIPv4Netmask;
            WLANAPDHCP = from.WLANAPDHCP;
            WLANAPIPv4RangeBegin = from.WLANAPIPv4RangeBegin;
            WLANAPIPv4RangeEnd = from.WLANAPIPv4RangeEnd;
        }

        public void Clear()
        {
            // Enum-backed properties get cast enum values, the two IP modes get the DHCP name,
            // numbers get fixed values, and every other string becomes empty, so right after Clear
            // no string property is null.
            WLANType = (int)WlanType.Off;
            WLANCountryCode = string.Empty;
            WLANInfraFactoryWirelessMode = string.Empty;
            WLANInfraSSID = string.Empty;
            WLANInfraSecurity = (int)WlanAuthType.None;
            WLANInfraUserName = string.Empty;
            WLANInfraPSK = string.Empty;
            WLANInfraUserPassword = string.Empty;
            WLANInfraEncryption = (int)WlanEncryption.Unknown;
            // Enum ToString yields the member name, so the stored text is that name and not its
            // numeric value.
            WLANInfraIPv4 = IPModeEnum.DHCP.ToString();
            WLANInfraIPv4Netmask = string.Empty;
            WLANInfraIPv4Gateway = string.Empty;
            WLANInfraIPv6 = IPModeEnum.DHCP.ToString();
            WLANInfraIPv6SubPrefixLength = string.Empty;
            WLANInfraDNS = string.Empty;
            WLANInfraAllowedChannels = string.Empty;
            WlanInfraRoamingThreshold = DefaultWlanInfraRoamingThreshold;
            WLANAPSSID = string.Empty;
            WLANAPBroadcastSSID = false;
            WLANAPPSK = string.Empty;
            WLANAPEncryption = (int)WlanEncryption.Unknown;
            WLANAPChannel = 11;
            WLANAPMaxClients = 0;
            WLANAPIPv4 = string.Empty;
            WLANAPIPv4Netmask = string.Empty;
            WLANAPDHCP = true;
            WLANAPIPv4RangeBegin = string.Empty;
            WLANAPIPv4RangeEnd = string.Empty;
        }

        public bool Equals(WlanConfigurationItem other)
        {
            var equal = true;

            // Null never equals an instance, and the same reference always equals itself without
            // running the 28 comparisons.
            if(other == null)
            {
                return false;
            }

            if(ReferenceEquals(this, other))
            {
                return true;
            }

            // The two-argument Equals here is the static object.Equals: it treats two nulls as
            // equal, boxes the int and bool values, compares strings by ordinal, case-sensitive
            // content, and the chain stops at the first mismatch. Example: two items that differ
            // only in WLANInfraSSID "Lab" versus "lab" are unequal.
            return equal &&
                   Equals(WLANType, other.WLANType) &&
                   Equals(WLANCountryCode, other.WLANCountryCode) &&
                   Equals(WLANInfraFactoryWirelessMode, other.WLANInfraFactoryWirelessMode) &&
                   Equals(WLANInfraSSID, other.WLANInfraSSID) &&
                   Equals(WLANInfraSecurity, other.WLANInfraSecurity) &&
                   Equals(WLANInfraUserName, other.WLANInfraUserName) &&
                   Equals(WLANInfraPSK, other.WLANInfraPSK) &&
                   Equals(WLANInfraUserPassword, other.WLANInfraUserPassword) &&
                   Equals(WLANInfraEncryption, other.WLANInfraEncryption) &&
                   Equals(WLANInfraIPv4, other.WLANInfraIPv4) &&
                   Equals(WLANInfraIPv4Netmask, other.WLANInfraIPv4Netmask) &&
                   Equals(WLANInfraIPv4Gateway, other.WLANInfraIPv4Gateway) &&
                   Equals(WLANInfraIPv6, other.WLANInfraIPv6) &&
                   Equals(WLANInfraIPv6SubPrefixLength, other.WLANInfraIPv6SubPrefixLength) &&
                   Equals(WLANInfraDNS, other.WLANInfraDNS) &&
                   Equals(WLANInfraAllowedChannels, other.WLANInfraAllowedChannels) &&
                   Equals(WlanInfraRoamingThreshold, other.WlanInfraRoamingThreshold) &&
                   Equals(WLANAPSSID, other.WLANAPSSID) &&
                   Equals(WLANAPBroadcastSSID, other.WLANAPBroadcastSSID) &&
                   Equals(WLANAPPSK, other.WLANAPPSK) &&
                   Equals(WLANAPEncryption, other.WLANAPEncryption) &&
                   Equals(WLANAPChannel, other.WLANAPChannel) &&
                   Equals(WLANAPMaxClients, other.WLANAPMaxClients) &&
                   Equals(WLANAPIPv4, other.WLANAPIPv4) &&
                   Equals(WLANAPIPv4Netmask, other.WLANAPIPv4Netmask) &&
                   Equals(WLANAPDHCP, other.WLANAPDHCP) &&
                   Equals(WLANAPIPv4RangeBegin, other.WLANAPIPv4RangeBegin) &&
                   Equals(WLANAPIPv4RangeEnd, other.WLANAPIPv4RangeEnd);
        }

        public override bool Equals(object obj)
        {
            // An object that is neither a WlanConfigurationItem nor a subclass becomes null in the
            // cast below, so the typed Equals returns false for it.
            if(obj == null)
            {
                return false;
            }

            if(ReferenceEquals(this, obj))
            {
                return true;
            }

            return Equals(obj as WlanConfigurationItem);
        }

        public override int GetHashCode()
        {
            // Combines every property that Equals compares, in the same order, so equal items
            // always get the same hash; a null string adds 0.
            var hashCode = WLANType.GetHashCode();

            // Each step multiplies the running value by 397 and XORs in the next hash, with
            // overflow wrapping in the default unchecked context. Example: WLANType 2 gives 2,
            // then a null WLANCountryCode gives 2 * 397 ^ 0 = 794.
            hashCode = (hashCode * 397) ^ (WLANCountryCode?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (WLANInfraFactoryWirelessMode?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (WLANInfraSSID?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ WLANInfraSecurity.GetHashCode();
            hashCode = (hashCode * 397) ^ (WLANInfraUserName?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (WLANInfraPSK?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (WLANInfraUserPassword?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ WLANInfraEncryption.GetHashCode();
            hashCode = (hashCode * 397) ^ (WLANInfraIPv4?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (WLANInfraIPv4Netmask?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (WLANInfraIPv4Gateway?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (WLANInfraIPv6?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (WLANInfraIPv6SubPrefixLength?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (WLANInfraDNS?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (WLANInfraAllowedChannels?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ WlanInfraRoamingThreshold.GetHashCode();
            hashCode = (hashCode * 397) ^ (WLANAPSSID?.GetHashCode() ?? 0);
            // bool.GetHashCode gives 1 for true and 0 for false, so each boolean property only
            // flips the lowest bit at its step.
            hashCode = (hashCode * 397) ^ WLANAPBroadcastSSID.GetHashCode();
            hashCode = (hashCode * 397) ^ (WLANAPPSK?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ WLANAPEncryption.GetHashCode();
            hashCode = (hashCode * 397) ^ WLANAPChannel.GetHashCode();
            hashCode = (hashCode * 397) ^ WLANAPMaxClients.GetHashCode();
            hashCode = (hashCode * 397) ^ (WLANAPIPv4?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (WLANAPIPv4Netmask?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ WLANAPDHCP.GetHashCode();
            hashCode = (hashCode * 397) ^ (WLANAPIPv4RangeBegin?.GetHashCode() ?? 0);
            hashCode = (hashCode * 397) ^ (WLANAPIPv4RangeEnd?.GetHashCode() ?? 0);

            // The result changes when any property is set, so an item used as a dictionary key or
            // set member must not be changed while it is stored there.
            return hashCode;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Builds one line of "Name: value" pairs joined by ", ", with no separator before the
            // first pair; nameof keeps the labels in step with the property names. Null and empty
            // strings print as nothing, e.g. "WLANCountryCode: ," after Clear. Every property,
            // including WLANInfraPSK, WLANInfraUserPassword and WLANAPPSK, appears exactly as
            // stored.
            sb.AppendFormat("{0}: {1}", nameof(WLANType), WLANType);
            sb.AppendFormat(", {0}: {1}", nameof(WLANCountryCode), WLANCountryCode);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraFactoryWirelessMode), WLANInfraFactoryWirelessMode);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraSSID), WLANInfraSSID);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraSecurity), WLANInfraSecurity);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraUserName), WLANInfraUserName);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraPSK), WLANInfraPSK);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraUserPassword), WLANInfraUserPassword);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraEncryption), WLANInfraEncryption);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraIPv4), WLANInfraIPv4);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraIPv4Netmask), WLANInfraIPv4Netmask);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraIPv4Gateway), WLANInfraIPv4Gateway);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraIPv6), WLANInfraIPv6);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraIPv6SubPrefixLength), WLANInfraIPv6SubPrefixLength);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraDNS), WLANInfraDNS);
            sb.AppendFormat(", {0}: {1}", nameof(WLANInfraAllowedChannels), WLANInfraAllowedChannels);
            sb.AppendFormat(", {0}: {1}", nameof(WlanInfraRoamingThreshold), WlanInfraRoamingThreshold);
            sb.AppendFormat(", {0}: {1}", nameof(WLANAPSSID), WLANAPSSID);
            sb.AppendFormat(", {0}: {1}", nameof(WLANAPBroadcastSSID), WLANAPBroadcastSSID);
            sb.AppendFormat(", {0}: {1}", nameof(WLANAPPSK), WLANAPPSK);
            sb.AppendFormat(", {0}: {1}", nameof(WLANAPEncryption), WLANAPEncryption);
            sb.AppendFormat(", {0}: {1}", nameof(WLANAPChannel), WLANAPChannel);
            sb.AppendFormat(", {0}: {1}", nameof(WLANAPMaxClients), WLANAPMaxClients);
            sb.AppendFormat(", {0}: {1}", nameof(WLANAPIPv4), WLANAPIPv4);
            sb.AppendFormat(", {0}: {1}", nameof(WLANAPIPv4Netmask), WLANAPIPv4Netmask);
            sb.AppendFormat(", {0}: {1}", nameof(WLANAPDHCP), WLANAPDHCP);
            sb.AppendFormat(", {0}: {1}", nameof(WLANAPIPv4RangeBegin), WLANAPIPv4RangeBegin);
            sb.AppendFormat(", {0}: {1}", nameof(WLANAPIPv4RangeEnd), WLANAPIPv4RangeEnd);

            // No separator follows the last pair, so the text ends with the WLANAPIPv4RangeEnd
            // value.
            return sb.ToString();
        }

        #endregion
    }
}
