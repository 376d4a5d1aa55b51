/*
 * Mirrors a ConnectionItem's connection details into change-notifying properties for binding,
 * copying them once at construction and again on each Updated event, and builds IPv4 or IPv6
 * endpoint objects from the same item.
 */
using System;
using LorreLor;
using LorreLor.Data;
using VocomViewModel;

namespace VCIConfig.ViewModel
{
    public class ConnectionItemViewModel: INotifyPropertyChangedDictionaryImpl
    {
        private readonly ConnectionItem connectionItem;

        public string SerialNumber { get { return GetValue<string>(); } private set { SetValue(value); } }
        public ConnectionType ConnectionType { get { return GetValue<ConnectionType>(); } private set { SetValue(value); } }
        public bool IsUsbConnected { get { return GetValue<bool>(); } private set { SetValue(value); } }
        public bool IsWlanConnected { get { return GetValue<bool>(); } private set { SetValue(value); } }
        public string IPv4Address { get { return GetValue<string>(); } private set { SetValue(value); } }
        public string IPv6Address { get { return GetValue<string>(); } private set { SetValue(value); } }
        public string IPv6AddressEx { get { return GetValue<string>(); } private set { SetValue(value); } }
        public bool IPv4Available { get { return GetValue<bool>(); } private set { SetValue(value); } }
        public bool IPv6Available { get { return GetValue<bool>(); } private set { SetValue(value); } }
        public uint InterfaceIndex { get { return GetValue<uint>(); } private set { SetValue(value); } }

        public ConnectionItemViewModel(ConnectionItem connectionItem)
        {
            this.connectionItem = connectionItem;
            Update();
            // The handler runs on whichever thread raises Updated, so the property changes are
            // raised on that thread too.
            connectionItem.Updated += (s, e) => { Update(); };
        }

        /// <summary>
        /// The setters are private, so this copy is the only writer of these properties.
        /// </summary>
        private void Update()
        {
            SerialNumber = connectionItem.SerialNumber;
            ConnectionType = connectionItem.ConnectionType;
            IsUsbConnected = connectionItem.IsUsbConnected;
            IsWlanConnected = connectionItem.IsWlanConnected;
            IPv4Address = connectionItem.IPv4Address;
            IPv6Address = connectionItem.IPv6Address;
            IPv4Available = connectionItem.IPv4Available;
            IPv6Available = connectionItem.IPv6Available;
            InterfaceIndex = connectionItem.InterfaceIndex;
            // Derived after both inputs are copied: address fe80::1 with interface index 12 gives
            // fe80::1%12, the scoped form; without IPv6 it is empty.
            IPv6AddressEx = IPv6Available ? String.Format("{0}%{1}", IPv6Address, InterfaceIndex) : string.Empty;
        }

        /// <summary>
        /// Each call builds a new endpoint from the underlying connection item, not from the values
        /// copied into this view model.
        /// </summary>
        public INativeEndPoint GetIPv4ConnectionItem()
        {
            return new IPv4ConnectionItem(connectionItem);
        }

        public INativeEndPoint GetIPv6ConnectionItem()
        {
            return new IPv6ConnectionItem(connectionItem);
        }
    }
}
