using System;
using System.IO;
using System.Threading;
using Generics.Utils;
using LorreLor;
using LorreLor.Data;
using Tests.Common;
using VCIConfig.ViewModel;
using VocomDevices;
using Xunit;

namespace VCIConfig.Tests
{
    /// <summary>
    /// The Connection/WLAN page's work below its view, as the page does it, against an adapter in
    /// a WLAN infrastructure simulated by the stand-ins of the native libraries (stubs/native).
    /// </summary>
    public class WlanPagesTests : IDisposable
    {
        const string Wlan = "7320005";
        readonly Vocom2DeviceGate gate;

        public WlanPagesTests()
        {
            TestEnvironment.Init();
            TestEnvironment.UseAdapterStandIn(Wlan + ";Van;3;Infra");
            gate = new Vocom2DeviceGate(new DeviceLangResources());
            gate.Start();
            for (int i = 0; i < 200 && gate.GetDevice(Wlan) == null; i++) Thread.Sleep(50);
        }

        public void Dispose() => gate.Stop();

        // An adapter that never had an address set reports empty IP fields: the page shows DHCP.
        [Theory]
        [InlineData("", IPModeEnum.DHCP, "")]
        [InlineData("DHCP", IPModeEnum.DHCP, "")]
        [InlineData("192.0.2.10", IPModeEnum.IPAddress, "192.0.2.10")]
        public void StoredIPv4FieldGivesModeAndAddress(string stored, IPModeEnum mode, string address)
        {
            Assert.Equal(mode, NetworkUtil.GetIPv4Mode(stored, out string read));
            Assert.Equal(address, read);
        }

        // Loading a certificate (CertificateInfoController): the file is installed, the adapter's
        // certificate information read back and shown; EAP-PEAP needs the CA certificate, EAP-TLS
        // also a client certificate, which this adapter lacks.
        [Fact]
        public void InstalledCaCertificateIsShownAndTheMissingClientCertificateNoted()
        {
            string file = Path.Combine(TestEnvironment.Folder, Guid.NewGuid().ToString("N") + ".pem");
            File.WriteAllText(file, DepotCa);
            Assert.Equal(ConfigApiResult.Success, gate.SetCertificate(Wlan, file, ""));
            Assert.Equal(ConfigApiResult.Success, gate.GetCertificateInformation(Wlan, out string info));

            var certificates = new CertificateInfoViewModel();
            certificates.SetCertificateInfo(Wlan, info, WlanAuthType.EapPeap);
            Assert.True(certificates.ServerCert.IsValid);
            Assert.Equal(new[] { "Depot CA", "Depot CA" }, new[] { certificates.ServerCert.Issuer, certificates.ServerCert.Subject });
            Assert.False(certificates.IsCertInfoDownloadRequired(Wlan, WlanAuthType.EapPeap));
            Assert.Single(certificates.ViewItemsList);

            certificates.SetCertificateInfo(Wlan, info, WlanAuthType.EapTls);
            Assert.False(certificates.IsPresent);
            Assert.True(certificates.IsCertInfoDownloadRequired(Wlan, WlanAuthType.EapTls));
            Assert.Equal(2, certificates.ViewItemsList.Count);
            Assert.Equal(LangResources.Resources.NoCertificateLoaded, certificates.ClientCertViewItems.Items[0].Caption);

            // a failed read shows no certificate
            certificates.SetCertificateInfo(Wlan, string.Empty, WlanAuthType.EapPeap);
            Assert.False(certificates.IsPresent);
        }

        const string DepotCa = @"-----BEGIN CERTIFICATE-----
MIIBfTCCASOgAwIBAgIUOOQzs+unxSIXBV0nWTkTd677j0owCgYIKoZIzj0EAwIw
EzERMA8GA1UEAwwIRGVwb3QgQ0EwIBcNMjYxMjEzMTMwMDA5WhgPMjEyNjExMTkx
MzAwMDlaMBMxETAPBgNVBAMMCERlcG90IENBMFkwEwYHKoZIzj0CAQYIKoZIzj0D
AQcDQgAEqdoQp+dU8tOxSp7c5Y+c7Q8zDeK77sngBIquyjgqxC7OErmjqIEfvH1P
+7X32jwr5w5dLDV3Mx41NZNO/nAuL6NTMFEwHQYDVR0OBBYEFOUAodmy5//vi9if
eRzw9WZt+KchMB8GA1UdIwQYMBaAFOUAodmy5//vi9ifeRzw9WZt+KchMA8GA1Ud
EwEB/wQFMAMBAf8wCgYIKoZIzj0EAwIDSAAwRQIhAKlMrRVId0TIyqLB4I/D7J7T
YSoBwn53P0/GmVdUY5qkAiA1o2WQdavHcj0qI1Z6MB1wsjBDy7a2TQIv/tTmS1jf
bg==
-----END CERTIFICATE-----
";
    }
}
