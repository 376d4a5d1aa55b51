/*
 * Checks NetworkUtil's address rules for the WLAN pages: strict four-number IPv4 parsing, the
 * shape of a subnet mask, host and gateway addresses against a mask, host names, IPv6 addresses
 * and prefix lengths, and the mode strings written for DHCP, APIPA or a fixed address. It also
 * checks which networks count as secured, and that a network the PC is not connected to yields
 * none of the PC's settings. TryParseIpv4Address is called both as a static method and as a string
 * extension.
 */
using System.Net;
using BRIVEFEN.Network;
using Generics.Utils;
using Xunit;

namespace VCIConfig.Tests
{
    // The address checks of the WLAN pages (infrastructure and access point); addresses are from
    // the documentation ranges.
    public class NetworkUtilTests
    {
        [Fact]
        public void FixedAddressSettingsOfOneSubnetAreAccepted()
        {
            // A /24 network with host .10 and gateway .1 passes every check below.
            IPAddress address = NetworkUtil.TryParseIpv4Address("192.0.2.10");
            IPAddress mask = "255.255.255.0".TryParseIpv4Address();
            IPAddress gateway = NetworkUtil.TryParseIpv4Address("192.0.2.1");

            Assert.True(mask.IsValidIpv4SubnetMask());
            Assert.True(address.IsValidIpv4Address(mask));
            Assert.True(gateway.IsValidIpv4Address(mask));
            Assert.True(address.IsValidIpv4GatewayAddress(mask, gateway));
            // For IPAddress mode the address itself is written; for DHCP and APIPA only the mode
            // name is written, whatever address is passed.
            Assert.Equal("192.0.2.10", NetworkUtil.SetIPv4Mode(IPModeEnum.IPAddress, "192.0.2.10"));
            Assert.Equal("DHCP", NetworkUtil.SetIPv4Mode(IPModeEnum.DHCP, "192.0.2.10"));
            Assert.Equal("APIPA", NetworkUtil.SetIPv4Mode(IPModeEnum.APIPA, ""));
            Assert.Equal("DHCP", NetworkUtil.SetIPv6Mode(IPModeEnum.DHCP, "2001:db8::1"));
        }

        // Only four decimal numbers count: the short and hexadecimal forms IPAddress takes are
        // typing errors in these fields.
        [Theory]
        [InlineData("192.0.2")]
        [InlineData("192.0.2.256")]
        [InlineData("0x7f.0.0.1")]
        public void Ipv4TextIsRejected(string text)
        {
            // The parser and IsIpv4Address refuse the same texts.
            Assert.Null(text.TryParseIpv4Address());
            Assert.False(NetworkUtil.IsIpv4Address(text));
        }

        [Theory]
        [InlineData("255.255.255.252", true)]
        [InlineData("255.255.255.254", false)]
        [InlineData("0.0.0.0", false)]
        [InlineData("255.0.255.0", false)]
        public void SubnetMaskNeedsLeadingOnesAndRoomForHosts(string mask, bool valid)
        {
            Assert.Equal(valid, mask.TryParseIpv4Address().IsValidIpv4SubnetMask());
        }

        [Theory]
        [InlineData("192.0.2.0", "255.255.255.0", false)]     // network address
        [InlineData("192.0.2.255", "255.255.255.0", false)]   // broadcast
        [InlineData("198.51.0.255", "255.255.0.0", true)]     // .255 is a host in a /16
        [InlineData("127.0.0.5", "255.0.0.0", false)]
        public void HostAddressMustBeUnicastAndNoSubnetEdge(string address, string mask, bool valid)
        {
            Assert.Equal(valid, address.TryParseIpv4Address().IsValidIpv4Address(mask.TryParseIpv4Address()));
        }

        [Fact]
        public void GatewayMustBeAnotherAddressOfTheSubnet()
        {
            IPAddress address = "192.0.2.10".TryParseIpv4Address();
            IPAddress mask = "255.255.255.0".TryParseIpv4Address();

            Assert.False(address.IsValidIpv4GatewayAddress(mask, "198.51.100.1".TryParseIpv4Address()));
            Assert.False(address.IsValidIpv4GatewayAddress(mask, "192.0.2.10".TryParseIpv4Address()));
            Assert.True(address.IsValidIpv4GatewayAddress("255.255.0.0".TryParseIpv4Address(), "192.0.3.1".TryParseIpv4Address()));
        }

        // A dotted address is no host name, so an address as host identifier needs no name server.
        [Theory]
        [InlineData("7150001.example", true)]
        [InlineData("192.0.2.1", false)]
        [InlineData("-adapter", false)]
        [InlineData("my_adapter", false)]
        [InlineData("workshop..example", false)]
        [InlineData("wörkshop", false)]
        [InlineData(null, false)]
        public void HostNameFollowsRfc1123(string name, bool valid)
        {
            // A dotted name with a letter label passes. An all-numeric dotted address, a leading
            // hyphen, an underscore, an empty label, a non-ASCII letter and null all fail.
            Assert.Equal(valid, NetworkUtil.IsHostName(name));
        }

        [Fact]
        public void HostNameLabelsAreLimitedTo63Characters()
        {
            Assert.True(NetworkUtil.IsHostName(new string('a', 63)));
            // The limit is per label: 63 characters pass, 64 fail.
            Assert.False(NetworkUtil.IsHostName(new string('a', 64)));
        }

        [Theory]
        [InlineData("2001:db8::1", true)]
        [InlineData("2001:db8::g", false)]
        [InlineData("192.0.2.1", false)]
        public void Ipv6AddressIsParsed(string text, bool valid)
        {
            // IPv4 text is not taken as an IPv6 address.
            Assert.Equal(valid, NetworkUtil.TryParseIpv6Address(text) != null);
        }

        [Theory]
        [InlineData("64", true)]
        [InlineData("0", false)]
        [InlineData("129", false)]
        [InlineData("+64", false)]
        public void Ipv6PrefixLengthIsOneTo128(string text, bool valid)
        {
            // The range is 1 to 128, and "+64" fails even though int.Parse accepts a leading sign.
            Assert.Equal(valid, NetworkUtil.IsIpv6PrefixLength(text));
        }

        [Theory]
        [InlineData(e_DOT11_AUTH_ALGORITHM.RSNA, true, true)]
        [InlineData(e_DOT11_AUTH_ALGORITHM.WPA_PSK, true, false)]
        [InlineData(e_DOT11_AUTH_ALGORITHM.IEEE80211_OPEN, false, false)]
        public void OnlySecuredNetworksCanBeJoined(e_DOT11_AUTH_ALGORITHM algorithm, bool onlyWpa2, bool connectible)
        {
            // With onlyWpa2 set, WPA_PSK is refused while RSNA passes. An open network is refused
            // even without that flag.
            Assert.Equal(connectible, NetworkUtil.IsSecuredConnectibleNetwork(new NetworkData { NetworkSSID = "Office", AuthAlgorithm = algorithm }, onlyWpa2));
        }

        // The PC's own settings are read only for the network it is connected to.
        [Fact]
        public void NetworkNotConnectedGivesNoPcAddress()
        {
            var network = new NetworkData { NetworkSSID = "Office", AuthAlgorithm = e_DOT11_AUTH_ALGORITHM.RSNA_PSK, IsConnected = false };

            // With IsConnected false, the static and automatic IP checks answer false and both
            // address reads return null, even for a secured network.
            Assert.False(NetworkUtil.IsIpv4StaticIP(network));
            Assert.False(NetworkUtil.IsIpv4AutoIP(network));
            Assert.Null(NetworkUtil.GetMaskedIpv4Address(network));
            Assert.Null(NetworkUtil.GetIpv4SubnetMask(network));
        }
    }
}
