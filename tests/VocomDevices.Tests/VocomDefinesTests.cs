/*
 * Covers static helpers: serial number normalisation, reading the app and boot versions from an
 * update package's VERSION_INFO, the firmware compatibility check against the version stored in
 * the registry, and the parsing of the state;percent text passed to an update item's callback.
 */
using System.IO;
using Ionic.Zip;
using Microsoft.Win32;
using Tests.Common;
using VocomDevices.ConfigDllApi.Structures;
using VocomDevices.LocateDllApi.Constants;
using Xunit;

namespace VocomDevices.Tests
{
    public class VocomDefinesTests
    {
        /// <summary>
        /// Input is trimmed and brought to the uppercase "SN" form; a blank string gives an empty
        /// one.
        /// </summary>
        [Theory]
        [InlineData("7160001", "SN7160001")]
        [InlineData(" sn7160001 ", "SN7160001")]
        [InlineData("  ", "")]
        public void SerialNumberIsNormalized(string serialNumber, string expected)
        {
            Assert.Equal(expected, VocomDefines.NormalizeSerialNumber(serialNumber));
        }

        [Fact]
        public void UpdatePackageVersionIsReadFromTheZip()
        {
            string path = Path.GetTempFileName();
            using (var zip = new ZipFile())
            {
                zip.AddEntry("package/VERSION_INFO", "BOOT=1.0.7:boot.bin\nAPP=2.5.0-S:app.bin\n");
                zip.AddEntry("package/app.bin", new byte[16]);
                zip.Save(path);
            }
            // The APP line gives the version and its "-S" suffix sets isSecure; the BOOT line
            // gives the boot version.
            Assert.Equal("2.5.0-S", VocomFirmwareDefines.ExtractUpdatePackageVersion(path, out string boot, out bool isSecure));
            Assert.Equal("1.0.7", boot);
            Assert.True(isSecure);

            using (var zip = new ZipFile())
            {
                zip.AddEntry("VERSION_INFO", "APP=2.5.0:app.bin\n");
                zip.Save(path);
            }
            // Without a boot entry the package is not valid.
            Assert.Equal(string.Empty, VocomFirmwareDefines.ExtractUpdatePackageVersion(path, out _, out isSecure));
            Assert.False(isSecure);
            File.Delete(path);
        }

        [Fact]
        public void OtherMajorReleaseIsIncompatible()
        {
            TestEnvironment.Init();
            // Against the stored 2.4.1, another 2.x firmware is compatible and 1.9.3 is not; text
            // that is not a version is not flagged.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II", "Firmware Version", "2.4.1");
            Assert.False(VocomFirmwareDefines.IsIncompatibleFirmwareVersion("2.6.0-S"));
            Assert.True(VocomFirmwareDefines.IsIncompatibleFirmwareVersion("1.9.3"));
            Assert.False(VocomFirmwareDefines.IsIncompatibleFirmwareVersion("unknown"));
        }

        [Fact]
        public void UpdateProgressIsParsedFromTheCallbackText()
        {
            var item = new UpdateItem();
            item.Attach("7160001");
            // Upload;40 gives Result 200 and Progress 40; unreadable text is still accepted and
            // leaves the state at Upload; Reboot;100 sets Result 100.
            Assert.True(item.mUpdateCallback("Upload;40"));
            Assert.Equal(200, item.Result);
            Assert.Equal(40, item.Progress);
            Assert.True(item.mUpdateCallback("nonsense"));
            Assert.Equal(LorreLor.Data.UpdateState.Upload, item.State);
            Assert.True(item.mUpdateCallback("Reboot;100"));
            Assert.Equal(100, item.Result);

            // Attaching again starts over: Error gives 101, and after Release the callback returns
            // false.
            item.Attach("7160001");
            item.mUpdateCallback("Error;0");
            Assert.Equal(101, item.Result);
            item.Release();
            Assert.False(item.mUpdateCallback("Update;10"));
        }
    }
}
