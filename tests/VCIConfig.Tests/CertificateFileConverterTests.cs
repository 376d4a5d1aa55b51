/*
 * Checks CertificateFileConverter, which gives the path to send for a certificate. A binary CA
 * file under EapTlsPsk becomes a temporary PEM copy with the same extension. A PEM file, a client
 * certificate under EapTls and an unreadable file are each passed through unchanged. Each test
 * writes into its own folder under TestEnvironment.Folder.
 */
using System;
using System.IO;
using LorreLor.Data;
using Tests.Common;
using VCIConfig.Convertor;
using Xunit;

namespace VCIConfig.Tests
{
    // A PEAP CA certificate reaches the adapter Base64-encoded: binary (DER) files are converted
    // to a temporary PEM copy, which Dispose removes.
    public class CertificateFileConverterTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and files
        /// cannot collide.
        /// </summary>
        private readonly string folder = Path.Combine(TestEnvironment.Folder, Guid.NewGuid().ToString("N"));

        public CertificateFileConverterTests()
        {
            Directory.CreateDirectory(folder);
        }

        private string Write(string name, byte[] content)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public void BinaryCaCertificateIsSentAsPemCopy()
        {
            // Arbitrary bytes; the copy is checked against the Base64 of exactly these bytes.
            byte[] der = { 0x30, 0x82, 0x01, 0x0a, 0x02, 0x01, 0x00, 0xff, 0x80 };
            string original = Write("ca.cer", der);

            string copy;
            using (var converter = new CertificateFileConverter(original, WlanAuthType.EapTlsPsk))
            {
                copy = converter.CertificateFile;
                Assert.NotEqual(original, copy);
                Assert.EndsWith(".cer", copy);
                // For these nine bytes the copy is three lines: the header, one Base64 line and
                // the footer.
                string[] lines = File.ReadAllLines(copy);
                Assert.Equal("-----BEGIN CERTIFICATE-----", lines[0]);
                Assert.Equal(Convert.ToBase64String(der), lines[1]);
                Assert.Equal("-----END CERTIFICATE-----", lines[2]);
            }

            // The original stays in place after Dispose, while the copy is removed.
            Assert.True(File.Exists(original));
            // Nothing of the conversion is left in the temporary folder.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(copy), Path.GetFileNameWithoutExtension(copy) + "*"));
        }

        [Fact]
        public void PemFileOrClientCertificateIsSentAsItIs()
        {
            // The content already starts with the PEM header, so no copy is made.
            string pem = Write("ca.pem", System.Text.Encoding.ASCII.GetBytes("-----BEGIN CERTIFICATE-----\nMIIBCgIBAP+A\n-----END CERTIFICATE-----\n"));
            string pfx = Write("client.pfx", new byte[] { 0x30, 0x82, 0xff, 0x00 });

            using (var converter = new CertificateFileConverter(pem, WlanAuthType.EapTlsPsk))
                Assert.Equal(pem, converter.CertificateFile);
            // Under EapTls the binary client certificate is sent as it is.
            using (var converter = new CertificateFileConverter(pfx, WlanAuthType.EapTls))
                Assert.Equal(pfx, converter.CertificateFile);
        }

        // A file that cannot be read is passed on as it is, so the adapter call reports the error.
        [Fact]
        public void UnreadableFileIsNotReplaced()
        {
            // This path is never written, so the file cannot be read.
            string missing = Path.Combine(folder, "missing.cer");

            using (var converter = new CertificateFileConverter(missing, WlanAuthType.EapTlsPsk))
                Assert.Equal(missing, converter.CertificateFile);
        }
    }
}
