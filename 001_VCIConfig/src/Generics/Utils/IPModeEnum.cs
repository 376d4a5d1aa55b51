using System.Windows.Controls;

namespace Generics.Utils
{
    // Summary:
    //     The IP address allocation method.
    public enum IPModeEnum
    {
        /// <summary>
        /// Unknown is first, so a default value is Unknown.
        /// </summary>
        Unknown,
        DHCP,
        APIPA,
        IPAddress,
    }
}
