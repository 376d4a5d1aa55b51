/*
 * Checks the flags PreferredDevice derives from serial number, SSID and key. Serial 0 means no
 * device at all. A key with an SSID other than the default marks a protected access point. Serial
 * 7160001 needs its own key until one is stored, while 7150001 does not.
 */
using LorreLor.Data;
using Xunit;

namespace LorreLor.Tests
{
    public class PreferredDeviceTests
    {
        [Fact]
        public void NoSerialNumberIsNoPreferredDevice()
        {
            // With serial 0 the SSID and key given are ignored for every flag checked.
            var none = new PreferredDevice(0, "X", "Y");
            Assert.False(none.IsSet);
            Assert.True(none.IsEmpty);
            Assert.False(none.IsProtectedVocomAP);
            Assert.False(none.IsIndividualPskRequired);
        }

        [Fact]
        public void RenamedAccessPointWithKeyIsProtected()
        {
            var device = new PreferredDevice(7150001, "WORKSHOP-1", "k3y-k3y-k3y");
            Assert.True(device.IsProtectedVocomAP);
            Assert.False(device.IsUnprotectedVocomAPWithIndividualPsk);
            // The factory name with a key is not a protected access point.
            var factory = new PreferredDevice(7150001, device.DefaultSsid, "k3y-k3y-k3y");
            Assert.False(factory.IsProtectedVocomAP);
        }

        [Fact]
        public void TpmAdapterNeedsItsIndividualKeyUntilItIsStored()
        {
            var noKey = new PreferredDevice(7160001, "", "");
            Assert.True(noKey.IsIndividualRedPskRequired);
            // Storing a key under the default SSID ends the requirement, but the access point
            // stays unprotected with its individual key.
            var withKey = new PreferredDevice(7160001, noKey.DefaultSsid, "individual");
            Assert.False(withKey.IsIndividualRedPskRequired);
            Assert.True(withKey.IsUnprotectedVocomAPWithIndividualRedPsk);
            // Older adapters share the common key.
            Assert.False(new PreferredDevice(7150001, "", "").IsIndividualRedPskRequired);
        }
    }
}
